/*
 * Keeps equipment records in a dictionary keyed by id, filled from JSON text by LoadCache or from
 * a MessagePack file by LoadMessagePack. Add overwrites any record with the same id. Lookups go by
 * id, or by a linear scan on part and asset bundle number. The JSON path also resolves each
 * record's experience table through the dbExp singleton, so dbExp has to be loaded before it.
 */
using System.Collections.Generic;

using MiniJSON;
using MsgPack;

/// <summary>
/// Equipment DB.
/// </summary>
public class dbEquipment : SingletonMonoBehaviour<dbEquipment>
{
	Dictionary<string, entityEquipment>	m_cache = new Dictionary<string, entityEquipment>();

	/// <summary>
	/// Returns the live dictionary, so changes made through it change the DB.
	/// </summary>
	public Dictionary<string, entityEquipment>	dict{
		get{
			return m_cache;		
		}
	}

	//================================================================
	//
	public void	Clear()
	{
		m_cache.Clear();
	}
	
	protected override void Awake()
	{
		base.Awake();
		Clear();
	}

	// 指定したアイテムが存在するかどうか.
	public bool	Is(string id)
	{
		return m_cache.ContainsKey(id);
	}

	//================================================================
	/**
	 * アイテムエンティティ追加.
	 */
	public void		Add(entityEquipment entity)
	{
		// A later record replaces an earlier one with the same id, the reverse of the encounter
		// DB's first-wins rule.
		m_cache[entity.id] = entity;
	}

	/**.
	 * アイテムエンティティ取得.
	 */
	public entityEquipment	Get(string id)
	{
		if(id != null && m_cache.ContainsKey(id) == true)
			return m_cache[id];
		return null;
	}
	/// <summary>
	/// 部位・識別子から検索する
	/// </summary>
	public entityEquipment Get(int category, eEQUIPMENT_PART part, int abId)
	{
		// The number is padded to four digits to match the stored string, so 7 becomes "0007"
		// while 12345 keeps all five digits. The scan returns the first match in dictionary order,
		// or null.
		var abIdStr = abId.ToString("0000");
		foreach (var entity in m_cache.Values) {
			if (entity.category == category && entity.position == part && abIdStr.Equals(entity.abId)) {
				return entity;
			}
		}
		return null;
	}


		
	/// <summary>
	/// 部位・識別子から検索する
	/// </summary>
	public entityEquipment Get(eEQUIPMENT_PART part, int abId)
	{
		// Works like the overload above but ignores category, so when several categories share a
		// part and number, the one met first is returned.
		var abIdStr = abId.ToString("0000");
		foreach (var entity in m_cache.Values) {
			if (entity.position == part && abIdStr.Equals(entity.abId)) {
				return entity;
			}
		}
		return null;
	}

	/**
	 * アイテムエンティティ削除.
	 */
	public void		Del(string id)
	{
		// Unknown ids are ignored.
		if(m_cache.ContainsKey(id) == true)
			m_cache.Remove(id);
	}

	/**
	 * Load.
	 */
	void	AddFromJson(string text)
	{
		SharedString	sharedString = new SharedString();
		
		List<object> json = Json.Deserialize(text) as List<object>;
		
		for (int i = 0; i < json.Count; i++) {
			Dictionary<string, object> data = json[i] as Dictionary<string, object>;
			entityEquipment entity = new entityEquipment();
			
	        entity.id					= dbUtil.GetString(data, "id");
			// Absent keys fall back to dbUtil defaults; category defaults to 1 and abId to the
			// empty string.
			entity.category				= dbUtil.GetInt(data, "category", 1);
	        entity.position				= (eEQUIPMENT_PART)dbUtil.GetInt(data, "position");
	        entity.detailPosition		= dbUtil.GetInt(data, "detailPosition");
			entity.abId					= sharedString.Get(dbUtil.GetString(data, "abId", string.Empty));
			entity.setAbId				= sharedString.Get(dbUtil.GetString(data, "setAbId"));
	        entity.sex					= dbUtil.GetInt(data, "sex");
	        entity.str					= dbUtil.GetInt(data, "str");
	        entity.agi					= dbUtil.GetInt(data, "agi");
	        entity.vit					= dbUtil.GetInt(data, "vit");
	        entity.dex					= dbUtil.GetInt(data, "dex");
	        entity.maxHp				= dbUtil.GetInt(data, "maxHp");
	        entity.maxMp				= dbUtil.GetInt(data, "maxMp");
	        entity.mAtk					= dbUtil.GetInt(data, "mAtk");
	        entity.mHeal				= dbUtil.GetInt(data, "mHeal");
			entity.atk					= dbUtil.GetInt(data, "atk");
			entity.def					= dbUtil.GetInt(data, "def");
			entity.addSkill				= sharedString.Get(dbUtil.GetString(data, "addSkill"));
			// All 40 slots start at 100. Slots 1 to 30 are then read from named keys, each also
			// defaulting to 100, and slots 31 to 39 stay at 100.
			entity.tolerance			= new int[40];
			for(int j = 0; j < entity.tolerance.Length; j++) {
				entity.tolerance[j]		= 100;
			}
			entity.tolerance[ 0]		= 100;
			entity.tolerance[ 1]		= dbUtil.GetInt(data, "mera", 100);
			entity.tolerance[ 2]		= dbUtil.GetInt(data, "io", 100);
			entity.tolerance[ 3]		= dbUtil.GetInt(data, "bagi", 100);
			entity.tolerance[ 4]		= dbUtil.GetInt(data, "hyado", 100);
			entity.tolerance[ 5]		= dbUtil.GetInt(data, "dein", 100);
			entity.tolerance[ 6]		= dbUtil.GetInt(data, "doruma", 100);
			entity.tolerance[ 7]		= dbUtil.GetInt(data, "gira", 100);
			entity.tolerance[ 8]		= dbUtil.GetInt(data, "zibaria", 100);
			entity.tolerance[ 9]		= dbUtil.GetInt(data, "honoo", 100);
			entity.tolerance[10]		= dbUtil.GetInt(data, "hubuki", 100);
			entity.tolerance[11]		= dbUtil.GetInt(data, "zaki", 100);
			entity.tolerance[12]		= dbUtil.GetInt(data, "manusa", 100);
			entity.tolerance[13]		= dbUtil.GetInt(data, "doku", 100);
			entity.tolerance[14]		= dbUtil.GetInt(data, "mahotora", 100);
			entity.tolerance[15]		= dbUtil.GetInt(data, "mahoton", 100);
			entity.tolerance[16]		= dbUtil.GetInt(data, "ikihuu", 100);
			entity.tolerance[17]		= dbUtil.GetInt(data, "odorihuu", 100);
			entity.tolerance[18]		= dbUtil.GetInt(data, "konran", 100);
			entity.tolerance[19]		= dbUtil.GetInt(data, "maindo", 100);
			entity.tolerance[20]		= dbUtil.GetInt(data, "mahi", 100);
			entity.tolerance[21]		= dbUtil.GetInt(data, "nemuri", 100);
			entity.tolerance[22]		= dbUtil.GetInt(data, "down", 100);
			entity.tolerance[23]		= dbUtil.GetInt(data, "rukani", 100);
			entity.tolerance[24]		= dbUtil.GetInt(data, "bomie", 100);
			entity.tolerance[25]		= dbUtil.GetInt(data, "fool", 100);
			entity.tolerance[26]		= dbUtil.GetInt(data, "hack", 100);
			entity.tolerance[27]		= dbUtil.GetInt(data, "taihuu", 100);
			entity.tolerance[28]		= dbUtil.GetInt(data, "zanhuu", 100);
			entity.tolerance[29]		= dbUtil.GetInt(data, "regcurse", 100);
			entity.tolerance[30]		= dbUtil.GetInt(data, "recast", 100);
			entity.expType				= sharedString.Get(dbUtil.GetString(data, "expType"));
	        // Absent build-up and skill-cost keys take their own defaults of 2, 10, 1, 10 and 30.
	        entity.buildupReqExpMin		= dbUtil.GetInt(data, "buildupReqExpMin",	2);
	        entity.buildupReqExpMax		= dbUtil.GetInt(data, "buildupReqExpMax", 	10);
	        entity.buildupExp			= dbUtil.GetInt(data, "buildupExp",			1);
	        entity.skillSetCost			= dbUtil.GetInt(data, "skillSetCost",		10);
	        entity.skillChangeCost		= dbUtil.GetInt(data, "skillChangeCost",	30);

			// exp is resolved once here, so dbExp must already hold the table for expType when
			// this runs.
			entity.exp					= SingletonMonoBehaviour<dbExp>.instance.Get(entity.expType);

            Add(entity);
        }
	}

    /**
    * Load.
    */
    public bool	LoadCache(string filename)
	{
		// Nothing is cleared first, so a JSON load merges into the current data and replaces
		// same-id records.
		string fullpath = ExternalUtil.CreateFullpath(filename, eLOAD_PATH.eLOAD_RESOURCE, false);

        TextReader reader = new TextReader(fullpath, filename);
        
        if (reader.Exist() == true) {
            AddFromJson(reader.text);

			return true;
        }
		return false;
	}

	//================================================================
	/**
	 * メッセージパックからリストを追加.
	 */
	void	AddFromMsgPack(byte[] bytes)
	{
		ObjectPacker packer = new ObjectPacker();
		equipment_mast_raw[] array = packer.Unpack<equipment_mast_raw[]>(bytes);
		for(int i = 0; i < array.Length; i++) {
			entityEquipment entity = new entityEquipment();
			
			// Records from this path are added without the dbExp lookup that the JSON path makes.
			entity.SetFromRaw(array[i]);
			
			Add(entity);
		}
	}

    /**
     * Load.
     */
    public bool	LoadMessagePack(string filename)
	{
		CacheReader reader = new CacheReader();
		reader.Initialize(filename, eLOAD_PATH.eLOAD_RESOURCE, true);
		
		// Records are cleared only once the file is known to exist; a missing file keeps the
		// current data and returns false.
		if (reader.Exist() == true) {
			Clear();
			AddFromMsgPack(reader.GetAllBytes());
			reader.Terminate();
			return true;
		}

		reader.Terminate();

		return false;
	}
}
