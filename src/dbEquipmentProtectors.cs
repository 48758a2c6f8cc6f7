/*
 * Keeps per-equipment records keyed by equipmentId, with Add overwriting same-id records. A JSON
 * load merges into the current data, while a MessagePack load replaces it, but only when the file
 * exists. GetPart follows itemId into dbEquipment to find the part, and IsMayEvolve checks that
 * the evolution target is itself a key in this cache.
 */
using System.Collections.Generic;

using MiniJSON;
using MsgPack;

/// <summary>
/// Equipment protectors.
/// </summary>
public class dbEquipmentProtectors : SingletonMonoBehaviour<dbEquipmentProtectors>
{
	Dictionary<string, entityEquipmentProtectors>	m_cache = new Dictionary<string, entityEquipmentProtectors>();

	/// <summary>
	/// Returns the live dictionary rather than a copy.
	/// </summary>
	public Dictionary<string, entityEquipmentProtectors>	dict{
		get{
			return m_cache;		
		}
	}

	protected override void Awake()
	{
		base.Awake();
	}


	public void Clear()
	{
		m_cache.Clear();
	}
	public void Add(entityEquipmentProtectors entity)
	{
		m_cache[entity.equipmentId] = entity;
	}
	public bool Is(string protectorId)
	{
		if(string.IsNullOrEmpty(protectorId))
			return false;
		return m_cache.ContainsKey(protectorId);
	}
	public entityEquipmentProtectors Get(string equipmentId, eEQUIPMENT_PART part)
	{
		// An empty id is swapped for the id that Earth.Equip.GetNoneId gives for the part, so an
		// empty slot still resolves if a record is stored under that id.
		if(string.IsNullOrEmpty(equipmentId))
			equipmentId = Earth.Equip.GetNoneId(part);
		entityEquipmentProtectors entity;
		return m_cache.TryGetValue(equipmentId, out entity) ? entity : null;
	}
	public eEQUIPMENT_PART GetPart(string equipmentId)
	{
		// Weapon is returned for a null id, an unknown record, or an itemId that dbEquipment does
		// not hold.
		if (equipmentId == null) {
			return eEQUIPMENT_PART.eEQUIPMENT_PART_WEAPON;
		}

		entityEquipmentProtectors entity;
		m_cache.TryGetValue(equipmentId, out entity);
		if (entity != null) {
			var part = SingletonMonoBehaviour<dbEquipment>.instance.Get(entity.itemId);
			if (part != null) {
				return part.position;
			}
		}
		return eEQUIPMENT_PART.eEQUIPMENT_PART_WEAPON;
	}

	/**
	 * Load.
	 */
	void	AddFromJson(string text)
	{
		List<object> json = Json.Deserialize(text) as List<object>;

		for (int i = 0; i < json.Count; i++) {

			Dictionary<string, object> data = json[i] as Dictionary<string, object>;
			entityEquipmentProtectors entity = new entityEquipmentProtectors();
			
			entity.equipmentId = dbUtil.GetString(data, "equipmentId");
			entity.itemId = dbUtil.GetString(data, "itemId");
			entity.initialBuildup = dbUtil.GetInt(data, "initialBuildup", 0);
			// The JSON keys for the first skill end in 1 while the field names do not. Skill
			// levels and rare default to 1, and the other numbers to 0.
			entity.initialSkillId = dbUtil.GetString(data, "initialSkillId1");
			entity.initialSkillLevel = dbUtil.GetInt(data, "initialSkillLevel1", 1);
			entity.initialSkillId2 = dbUtil.GetString(data, "initialSkillId2");
			entity.initialSkillLevel2 = dbUtil.GetInt(data, "initialSkillLevel2", 1);
			entity.rare = dbUtil.GetByte(data, "rare", 1);
			entity.buildupUnderId = dbUtil.GetString(data, "buildupUnderId");
			entity.buildupLimit = dbUtil.GetByte(data, "buildupLimit", 0);
			entity.buildupKind = dbUtil.GetByte(data, "buildupKind", 0);
			entity.buildupValueMax = dbUtil.GetInt(data, "buildupValueMax", 0);

			entity.evolutionId = dbUtil.GetString(data, "evolutionId");
			entity.evolutionCnt = dbUtil.GetByte(data, "evolutionCnt", 0);
			entity.evolutionGold = dbUtil.GetInt(data, "evolutionGold", 0);
			entity.evolutionExp = dbUtil.GetInt(data, "evolutionExp", 0);
			entity.point = dbUtil.GetInt(data, "point", 0);
			
			Add(entity);
		}
	}

	/**
    * Load.
    */
    public bool LoadCache(string filename)
	{
		// Loads without clearing, so records merge with what is already held.
		string fullpath = ExternalUtil.CreateFullpath(filename, eLOAD_PATH.eLOAD_RESOURCE, false);

        TextReader reader = new TextReader(fullpath, filename);

        if (reader.Exist() == true) {
            AddFromJson(reader.text);

			return true;
        }
		return false;
	}

	/// <summary>
	/// メッセージパックからリストを追加
	/// </summary>
	void AddFromMsgPack(byte[] bytes)
	{
		ObjectPacker packer = new ObjectPacker();
		var array = packer.Unpack<equipment_protectors_mast_raw[]>(bytes);
		for (int i = 0; i < array.Length; i++) {
			entityEquipmentProtectors entity = new entityEquipmentProtectors();
			entity.SetFromRaw(array[i]);

			Add(entity);
		}
	}

    /// <summary>
	/// ファイル読み込み
	/// </summary>
    public bool	LoadMessagePack(string filename)
	{
		var reader = new CacheReader();
		reader.Initialize(filename, eLOAD_PATH.eLOAD_RESOURCE, true);
		// Clears only after the file is found; a missing file keeps the current records.
		if (reader.Exist()) {
			Clear();
			AddFromMsgPack(reader.GetAllBytes());
			reader.Terminate();
			return true;
		}

		reader.Terminate();

		return false;
	}

	/// <summary>
	/// 進化先が存在するか
	/// </summary>
	public bool IsMayEvolve(string equipmentId)
	{
		if(string.IsNullOrEmpty(equipmentId))
			return false;
		if(!m_cache.ContainsKey(equipmentId))
			return false;
		var data = m_cache[equipmentId];
		if(string.IsNullOrEmpty(data.evolutionId))
			return false;
		// Returns true only when evolutionId names another record loaded here, not merely when it
		// is set.
		return m_cache.ContainsKey(data.evolutionId);
	}
}
