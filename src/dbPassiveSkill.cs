/*
 * Holds passive skill master rows in a dictionary keyed by skill id. It is filled either from a
 * JSON cache file through LoadCache or from a MessagePack cache through LoadMessagePack. Both
 * paths build entityPassiveSkill objects and store them through Add, where a later row with the
 * same id replaces an earlier one. Get falls back to the NoneID entry for ids it does not know.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class dbPassiveSkill : SingletonMonoBehaviour<dbPassiveSkill> {
	const int version = 1;
	/// <summary>
	/// Public constant for other code to compare with an entity's content value; nothing in this
	/// class reads it.
	/// </summary>
	public const int serverContent = 900;	//サーバー処理で行う内容

	public static readonly string NoneID = "ps000";
	// --------------------------------------------------
	private Dictionary<string, bool>				m_lock = new Dictionary<string, bool>();
	private Dictionary<string, entityPassiveSkill>	m_cache = new Dictionary<string, entityPassiveSkill>();
	
	/// <summary>
	/// Exposes the live dictionary, so callers can change the cache without going through Add or
	/// Del.
	/// </summary>
	public Dictionary<string, entityPassiveSkill> dict{
		get{ return m_cache; }
	}


	public bool isPassiveSkill(string id){
		// Unlike Is, this passes a null id straight to ContainsKey, which throws instead of
		// returning false.
		return (m_cache.ContainsKey(id));
	}
	// --------------------------------------------------
	// [データ作成]
	// --------------------------------------------------
	public void Clear() {
		m_lock.Clear();
		m_cache.Clear();
	}

	// --------------------------------------------------
	// [関数]データベース作成（Awake）
	// --------------------------------------------------
	protected override void Awake() {
		base.Awake();
		this.Clear();
	}
	// --------------------------------------------------
	// 有無
	// --------------------------------------------------
	public bool Is(string id) {
		if (string.IsNullOrEmpty(id)) {
			return false;
		}
		if (m_cache.ContainsKey(id)) {
			return true;
		}
		return false;
	}

	// --------------------------------------------------
	// 追加
	// --------------------------------------------------
	public void Add(entityPassiveSkill entity) {
		// Indexer assignment: a duplicate id overwrites the earlier entity instead of being
		// ignored.
		m_cache[entity.id] = entity;
	}

	// --------------------------------------------------
	// 取得
	// --------------------------------------------------
	public entityPassiveSkill Get(string id) {
		if (string.IsNullOrEmpty(id)) {
			return null;
		}
		if (m_cache.ContainsKey(id)) {
			return m_cache[id];
		}
		// Unknown ids get the NoneID entry, while null or empty ids return null. This lookup
		// throws if the NoneID entry itself was never loaded.
		return m_cache[NoneID];
	}

	// --------------------------------------------------
	// 削除
	// --------------------------------------------------
	public void Del(string id) {
		if (m_cache.ContainsKey(id)) {
			m_cache.Remove(id);
		}
	}
	
	// --------------------------------------------------
	//　システム
	// --------------------------------------------------
	private void AddFromJson(string text) {
		IList list = MiniJSON.Json.Deserialize(text) as IList;
		for (int idx = 0, ecnt = list.Count; idx < ecnt; ++idx) {
			Dictionary<string, object> json = list[idx] as Dictionary<string, object>;
			entityPassiveSkill entity = new entityPassiveSkill();
			entity.id				= dbUtil.GetString( json, "id", null); 
			entity.skillRank		= dbUtil.GetInt( json, "skillRank", 0);
			entity.skillOrb			= dbUtil.GetInt( json, "skillOrb", 0);
			entity.content			= dbUtil.GetInt( json, "content", 0);
			entity.effectCategory	= dbUtil.GetString( json, "effectCategory", null);
			float dbValueRate 		= dbUtil.GetFloat( json, "valueRate", 0);
			// Rates are stored as percentages divided by 100, so 80 becomes 0.8. When
			// maxLvValueRate is absent it defaults to the undivided valueRate, so it also ends at
			// 0.8.
			entity.valueRate		= dbValueRate/100;
			entity.maxLvValueRate 	= dbUtil.GetFloat( json, "maxLvValueRate", dbValueRate)/100;
			
			entity.valueAdd			= dbUtil.GetFloat( json, "valueAdd", 0);
			// An absent max-level add value defaults to the base add value.
			entity.maxLvValueAdd 	= dbUtil.GetFloat( json, "maxLvValueAdd", entity.valueAdd);
			entity.element			= (eTOLERANCE)dbUtil.GetInt( json, "element", 0);
			entity.skillAction 		= dbUtil.GetString( json, "skillAction", null);
			entity.expType 			= dbUtil.GetString( json, "expType", null);
			entity.maxLv 			= dbUtil.GetInt( json, "maxLv", 0);
			entity.buildupExp 		= dbUtil.GetInt( json, "buildupExp", 1);
			entity.equipKind 		= dbUtil.GetInt( json, "equipKind", 0);
			// Defaults are 1 for buildupExp and -1 for jobKind; IsSkillEquip(eCLASS) treats -1 as
			// fitting every class.
			entity.jobKind = dbUtil.GetInt( json, "jobKind", -1);
			this.Add(entity);
		}
	}

	// --------------------------------------------------
	// 読み込み(local cache)
	// --------------------------------------------------
	public bool LoadCache(string filename) {
		// Clears before checking the file, so a missing file leaves the table empty.
		// LoadMessagePack instead clears only when its file exists.
		this.Clear();

		string path = ExternalUtil.CreateFullpath(filename, eLOAD_PATH.CACHE, false);
		TextReader tr = new TextReader(path, filename);
		if (tr.Exist()) {
			this.AddFromJson(tr.text);
			return true;
		}
		return false;
	}
	
	private void AddFromMsgPack( byte[] bytes)
	{
		MsgPack.ObjectPacker op = new MsgPack.ObjectPacker();
		// The whole file is one array of raw rows. Field conversion, including the percentage
		// division, happens in SetFromRaw.
		var list  = op.Unpack<passive_skill_mast_raw[]>(bytes);
		
		var list_len = list.Length;
		for (int idx = 0; idx < list_len; ++idx) 
		{
			passive_skill_mast_raw raw = list[idx];
			entityPassiveSkill entity = new entityPassiveSkill();
			entity.SetFromRaw( raw );
			this.Add(entity);
		}
	}
    public bool LoadMessagePack( string filename )
    {
		CacheReader cr = new CacheReader();
		cr.Initialize(filename, eLOAD_PATH.CACHE, true);		//キャッシュ読み込み
		if (cr.Exist()) {
			
			// Clearing only after the file is found keeps the previous contents when the file is
			// missing.
			this.Clear();
		
			AddFromMsgPack( cr.GetAllBytes() );
			cr.Terminate();
			return true;
		}
		
		cr.Terminate();
		return false;
    }
    
}
