/*
 * Keeps weapon master records in memory, keyed by equipment id, for lookups and evolution checks.
 * Records are loaded from a JSON text file (LoadCache) or a MessagePack file (LoadMessagePack) in
 * permanent storage. Each record becomes an entityEquipmentWeapon, built either from dictionary
 * keys through dbUtil getters or from a raw record through SetFromRaw, and goes into the cache
 * through Add, where a later record with the same id replaces an earlier one. Only the MessagePack
 * path clears the cache first; the JSON path merges into whatever is already loaded. The evolution
 * helpers follow each record's evolutionId inside this same cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;
using MsgPack;

public class entityEquipmentWeapon
{
	public string equipmentId;
	public string itemId;
	public int initialBuildup;
	public string[] initialSkillId;		//初期スキルID
	public int[] initialSkillLevel;		//初期スキルレベル
	public int[] skillCategory;			//スキルカテゴリ
	public int[] skillRank;				//スキルランク
	public byte rare;
	public string buildupUnderId;		//建て始め
	public byte buildupLimit;			//建て上限
	public byte buildupKind;			//建て種別
	public int buildupValueMax;
	public string evolutionId;		//進化先の武器ID
	public byte evolutionCnt;			//進化素材数
	public int evolutionGold;			//進化に必要なゴールド
	public int evolutionExp;			//進化に必要な経験値
	public int point;					//ポイント
	/// <summary>
	/// Twenty slots indexed by pheno number; both loaders leave 100 in any slot their source does
	/// not supply.
	/// </summary>
	public int[] phenoAtk = new int[20];	//属性

	/// <summary>
	/// SetFromRaw writes indices 0 to 5 of these arrays, so GAMEDEFINE.EQUIPMENT_SKILL_NUM_MAX must
	/// be at least 6 or that method throws IndexOutOfRangeException.
	/// </summary>
	public entityEquipmentWeapon()
	{
		initialSkillId = new string[GAMEDEFINE.EQUIPMENT_SKILL_NUM_MAX];
		initialSkillLevel = new int[GAMEDEFINE.EQUIPMENT_SKILL_NUM_MAX];
		skillCategory = new int[GAMEDEFINE.EQUIPMENT_SKILL_NUM_MAX];
		skillRank = new int[GAMEDEFINE.EQUIPMENT_SKILL_NUM_MAX];
	}

	public static readonly string[] PhenoToPassive = new string[]
	{
		string.Empty,
		string.Empty,
		string.Empty,
		string.Empty,
		string.Empty,
		string.Empty,
		string.Empty,
		string.Empty,
		string.Empty,
		string.Empty,
		string.Empty,
		string.Empty,
		string.Empty,
		string.Empty,
		string.Empty,
		string.Empty,
		string.Empty,
		string.Empty,
		string.Empty,
		string.Empty,
	};

	public void SetFromRaw(equipment_weapon_mast_raw raw)
	{
		equipmentId = raw.equipmentId;
		itemId = raw.itemId;
		initialBuildup = raw.initialBuildup;
		rare = raw.rare;
		buildupUnderId = raw.buildupUnderId;
		buildupLimit = raw.buildupLimit;
		buildupKind = raw.buildupKind;
		buildupValueMax = raw.buildupValueMax;
		evolutionId = raw.evolutionId;
		evolutionCnt = raw.evolutionCnt;
		evolutionGold = raw.evolutionGold;
		evolutionExp = raw.evolutionExp;
		point = raw.point;

		// Every slot starts at 100, so slots 0 and 15 to 19, which the raw record has no field
		// for, keep that value; only slots 1 to 14 are overwritten.
		for (int i = 0, imax = phenoAtk.Length; i < imax; i++)
			phenoAtk[i] = 100;
		phenoAtk[1] = raw.pheno1;
		phenoAtk[2] = raw.pheno2;
		phenoAtk[3] = raw.pheno3;
		phenoAtk[4] = raw.pheno4;
		phenoAtk[5] = raw.pheno5;
		phenoAtk[6] = raw.pheno6;
		phenoAtk[7] = raw.pheno7;
		phenoAtk[8] = raw.pheno8;
		phenoAtk[9] = raw.pheno9;
		phenoAtk[10] = raw.pheno10;
		phenoAtk[11] = raw.pheno11;
		phenoAtk[12] = raw.pheno12;
		phenoAtk[13] = raw.pheno13;
		phenoAtk[14] = raw.pheno14;

		initialSkillId[0] = raw.initialSkillId1;
		initialSkillId[1] = raw.initialSkillId2;
		initialSkillId[2] = raw.initialSkillId3;
		initialSkillId[3] = raw.initialSkillId4;
		initialSkillId[4] = raw.initialSkillId5;
		initialSkillId[5] = raw.initialSkillId6;

		initialSkillLevel[0] = raw.initialSkillLevel1;
		initialSkillLevel[1] = raw.initialSkillLevel2;
		initialSkillLevel[2] = raw.initialSkillLevel3;
		initialSkillLevel[3] = raw.initialSkillLevel4;
		initialSkillLevel[4] = raw.initialSkillLevel5;
		initialSkillLevel[5] = raw.initialSkillLevel6;

		// Slot 0 of category and rank is forced to 0, and raw fields numbered 2 to 6 fill indices
		// 1 to 5, the same layout the JSON loader produces.
		skillCategory[0] = 0;
		skillCategory[1] = raw.skillCategory2;
		skillCategory[2] = raw.skillCategory3;
		skillCategory[3] = raw.skillCategory4;
		skillCategory[4] = raw.skillCategory5;
		skillCategory[5] = raw.skillCategory6;

		skillRank[0] = 0;
		skillRank[1] = raw.skillRank2;
		skillRank[2] = raw.skillRank3;
		skillRank[3] = raw.skillRank4;
		skillRank[4] = raw.skillRank5;
		skillRank[5] = raw.skillRank6;
	}

	public string GetPassiveSkillId()
	{
		return string.Empty;
	}
}

public class dbEquipmentWeapon : SingletonMonoBehaviour<dbEquipmentWeapon>
{
	/// <summary>
	/// The dict property returns this same instance, so edits made through it change the cache
	/// directly.
	/// </summary>
	private Dictionary<string, entityEquipmentWeapon> m_cache = new Dictionary<string, entityEquipmentWeapon>();
	public Dictionary<string, entityEquipmentWeapon> dict { get { return m_cache; } }

	protected override void Awake()
	{
		base.Awake();
	}

	public void Clear()
	{
		m_cache.Clear();
	}

	public void Add(entityEquipmentWeapon entity)
	{
		// Assigning through the indexer means a duplicate equipmentId overwrites the earlier entry
		// instead of throwing; a null equipmentId makes the dictionary throw
		// ArgumentNullException.
		this.m_cache[entity.equipmentId] = entity;
	}

	public bool Is(string weaponId)
	{
		if (string.IsNullOrEmpty(weaponId))
			return false;
		return this.m_cache.ContainsKey(weaponId);
	}

	public entityEquipmentWeapon Get(string equipmentId)
	{
		// A null id is replaced with the weapon part's "none" item id from Earth.Equip, so a null
		// query returns that placeholder record if it is loaded; an empty string is not replaced
		// and simply misses.
		if (equipmentId == null)
			equipmentId = Earth.Equip.GetNoneItemId(eEQUIPMENT_PART.WEAPON);

		entityEquipmentWeapon weaponParam;
		return this.m_cache.TryGetValue(equipmentId, out weaponParam) ? weaponParam : null;
	}

	private void AddFromJson(string text)
	{
		//ルートをリスト型にキャストする
		IList rootList = Json.Deserialize(text) as IList;

		//リストのカウント分ループ
		int count = rootList.Count;

		for (int i = 0; i < count; ++i)
		{
			//Jsonから任意のクラスへの変換
			Dictionary<string, object> item = rootList[i] as Dictionary<string, object>;
			entityEquipmentWeapon entity = new entityEquipmentWeapon();

			entity.equipmentId = dbUtil.GetString(item, "equipmentId");
			entity.itemId = dbUtil.GetString(item, "itemId");
			// The JSON path reads keys pheno0 through pheno19, one per slot, with 100 for each
			// missing key, so it can fill slots that SetFromRaw never sets.
			for (int j = 0, jmax = entity.phenoAtk.Length; j < jmax; j++)
				entity.phenoAtk[j] = dbUtil.GetInt(item, "pheno" + j, 100);
			entity.initialBuildup = dbUtil.GetInt(item, "initialBuildup", 0);
			for(int j = 0; j < GAMEDEFINE.EQUIPMENT_SKILL_NUM_MAX; ++j)
			{
				// Keys are 1-based while slots are 0-based: slot 0 reads initialSkillId1 and
				// initialSkillLevel1. A missing level defaults to 1.
				entity.initialSkillId[j] = dbUtil.GetString(item, "initialSkillId" + (1 + j));
				entity.initialSkillLevel[j] = dbUtil.GetInt(item, "initialSkillLevel" + (1 + j), 1);
			}
			entity.skillCategory[0] = 0;
			entity.skillRank[0] = 0;
			// The loop starts at 1, so slot 0 stays 0 and slot 1 reads skillCategory2 and
			// skillRank2.
			for (int j = 1; j < GAMEDEFINE.EQUIPMENT_SKILL_NUM_MAX; ++j)
			{
				entity.skillCategory[j] = dbUtil.GetInt(item, "skillCategory" + (1 + j), 0);
				entity.skillRank[j] = dbUtil.GetInt(item, "skillRank" + (1 + j), 0);
			}
			entity.rare = dbUtil.GetByte(item, "rare", 1);
			entity.buildupUnderId = dbUtil.GetString(item, "buildupUnderId");
			entity.buildupLimit = dbUtil.GetByte(item, "buildupLimit", 0);
			entity.buildupKind = dbUtil.GetByte(item, "buildupKind", 0);
			entity.buildupValueMax = dbUtil.GetInt(item, "buildupValueMax", 0);
			entity.evolutionId = dbUtil.GetString(item, "evolutionId");
			entity.evolutionCnt = dbUtil.GetByte(item, "evolutionCnt", 0);
			entity.evolutionGold = dbUtil.GetInt(item, "evolutionGold", 0);
			entity.evolutionExp = dbUtil.GetInt(item, "evolutionExp", 0);
			entity.point = dbUtil.GetInt(item, "point", 0);

			this.Add(entity);
		}
	}

	public bool LoadCache(string filename)
	{
		// Nothing is cleared here, so loaded entries are merged over existing ones. When the file
		// is absent, the method returns false and leaves the cache untouched.
		string loadpath = ExternalUtil.CreateFullpath(filename, eLOAD_PATH.PERMANENT, false);
		var cache = new TextReader(loadpath, filename);
		if (cache.Exist())
		{
			AddFromJson(cache.text);
			return true;
		}
		return false;
	}

	private void AddFromMsgPack(byte[] bytes)
	{
		var msgpack = new ObjectPacker();
		var unpacked = msgpack.Unpack<equipment_weapon_mast_raw[]>(bytes);
		for(int i = 0, imax = unpacked.Length; i < imax; i++)
		{
			var entity = new entityEquipmentWeapon();
			entity.SetFromRaw(unpacked[i]);
			this.Add(entity);
		}
	}

	public bool LoadMessagePack(string filename)
	{
		var cache = new CacheReader();
		cache.Initialize(filename, eLOAD_PATH.PERMANENT, true);
		// The cache is cleared only once the file is known to exist, so a missing file keeps the
		// previous data; Terminate runs on both paths.
		if(cache.Exist())
		{
			this.Clear();
			AddFromMsgPack(cache.GetAllBytes());
			cache.Terminate();
			return true;
		}
		cache.Terminate();
		return false;
	}

	/// <summary>
	/// True only when the id is loaded, has a non-empty evolutionId, and that target is itself
	/// loaded; e.g. A with evolutionId B returns true only if B is in the cache.
	/// </summary>
	public bool IsMayEvolve(string equipmentId)
	{
		if (string.IsNullOrEmpty(equipmentId))
			return false;
		if (!this.m_cache.ContainsKey(equipmentId))
			return false;
		entityEquipmentWeapon weaponParam = this.m_cache[equipmentId];
		if (string.IsNullOrEmpty(weaponParam.evolutionId))
			return false;
		return this.m_cache.ContainsKey(weaponParam.evolutionId);
	}

	/// <summary>
	/// Linear scan over every record: true if any record names equipmentId as its evolution target.
	/// A null or empty id never equals a non-empty evolutionId, so it returns false.
	/// </summary>
	public bool IsEvolved(string equipmentId)
	{
		foreach (KeyValuePair<string, entityEquipmentWeapon> kvp in this.m_cache)
		{
			if (string.IsNullOrEmpty(kvp.Value.evolutionId))
				continue;
			if (!string.Equals(equipmentId, kvp.Value.evolutionId))
				continue;
			return true;
		}
		return false;
	}
}
