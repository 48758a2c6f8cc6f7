using System.Collections.Generic;
#if UNITY_EDITOR
using UnityEditor;
#endif

public class entityBG {
	public string id;
	public string nearFilename = null;
	public string midFilename = null;
	public float midSpeed = 0.0f;
	public string farFilename = null;
	public float farSpeed = 0.0f;
	public string uiBarFilename = null;

	// バトル背景用の項目
	public string battleGroundFilename = null;
	public string battleNearFilename = null;
	public string battleMidFilename = null;
	public string battleFarFilename = null;
	public string battleAnimTrigger = null;
	public string battleBossBgFilename = null;
	public bool bossHideWalk = false;

	public UnityEngine.Vector3[] battlePosOffset = new UnityEngine.Vector3[4]; // バトル中の表示座標オフセット位置
	public UnityEngine.Vector3 battleTreasure = UnityEngine.Vector3.zero;				// 宝箱の出現位置（バトル中）

	public entityBG(){
	}

	public void SetFromRaw(bg_mast_raw raw){
		id = raw.id;
		nearFilename = raw.nearFilename;
		midFilename = raw.midFilename;
		midSpeed = raw.midSpeed;
		farFilename = raw.farFilename;
		farSpeed = raw.farSpeed;
		uiBarFilename = raw.uiBarFilename;

		battleGroundFilename = raw.battleGroundFilename;
		battleNearFilename = raw.battleNearFilename;
		battleMidFilename = raw.battleMidFilename == "b_bgTrans" ? null : raw.battleMidFilename;
		battleFarFilename = raw.battleFarFilename;
		battleAnimTrigger = raw.battleAnimTrigger;
		battleBossBgFilename = raw.battleBossBgFilename;
		bossHideWalk = raw.bossHideWalk == 1;

		for(int i = 0; i < 4; i++){
			battlePosOffset[i].Set(0.0f, raw.battlePosOffsetY, raw.battlePosOffsetZ);
		}
		battleTreasure.Set(0.0f, raw.battleTreasureY, raw.battleTreasureZ);
	}
}

public class dbBG : SingletonMonoBehaviour<dbBG> {
	private const string NULL_REPLACEMENT_ID = "b_bgTrans";

	private string DefaultBGName = "bgMapplain01";
	Dictionary<string, entityBG> m_cache = new Dictionary<string, entityBG>();

	public string GetReplacementId(string id){
		return id == null ? NULL_REPLACEMENT_ID : id;
	}

	// アクセサ
	public Dictionary<string, entityBG> dict { get { return m_cache; } }

	// ------------------------------------

	public void Clear(){
		m_cache.Clear();
	}
	// ------------------------------------

	protected override void Awake(){
		base.Awake();
		Clear();
	}
	// ------------------------------------

	public void Add(entityBG entity){
		if(m_cache.ContainsKey(entity.id) == false){
			m_cache.Add(entity.id, entity);
		}else{
			UnityEngine.Debug.LogWarning("dbBG.Add: Already added "+entity.id);
		}
	}
	
	// ------------------------------------

	public entityBG Get(string id){
		try {
			if(IsExist(id)){
				return m_cache[id];
			}
		}
		catch {}
		// デフォルトを返す
		return m_cache[DefaultBGName];
	}

	// ------------------------------------

	public bool IsExist(string id){
		return (id != null && m_cache.ContainsKey(id));
	}
	
	// ------------------------------------
	private void AddFromJson(string text){
		List<object> list = MiniJSON.Json.Deserialize(text) as List<object>;
		System.Int32 cnt = list.Count;
		for(int i = 0; i < cnt; i++)
		{
			Dictionary<string, System.Object> dict = list[i] as Dictionary<string, System.Object>;
			entityBG entity = new entityBG();
			entity.id = dbUtil.GetString(dict, "id");
			entity.nearFilename = dbUtil.GetString(dict, "nearFilename");
			entity.midFilename = dbUtil.GetString(dict, "midFilename");
			entity.midSpeed = dbUtil.GetFloat(dict, "midSpeed");
			entity.farFilename = dbUtil.GetString(dict, "farFilename");
			entity.farSpeed = dbUtil.GetFloat(dict, "farSpeed");
			entity.uiBarFilename = dbUtil.GetString(dict, "uiBarFilename");

			entity.battleGroundFilename = dbUtil.GetString(dict, "battleGroundFilename");
			entity.battleNearFilename = dbUtil.GetString(dict, "battleNearFilename");
			entity.battleMidFilename = dbUtil.GetString(dict, "battleMidFilename");
			if(entity.battleMidFilename == NULL_REPLACEMENT_ID){
				entity.battleMidFilename = null;
			}
			entity.battleFarFilename = dbUtil.GetString(dict, "battleFarFilename");
			entity.battleAnimTrigger = dbUtil.GetString(dict, "battleAnimTrigger");
			entity.battleBossBgFilename = dbUtil.GetString(dict, "battleBossBgFilename");

			for(int j = 0; j < 4; j++){
				float x = dbUtil.GetFloat(dict, "battlePosOffsetX");
				float y = dbUtil.GetFloat(dict, "battlePosOffsetY");
				float z = dbUtil.GetFloat(dict, "battlePosOffsetZ");
				entity.battlePosOffset[j].Set(x, y, z);
			}
			entity.battleTreasure = UnityEngine.Vector3.zero;
			entity.battleTreasure.y = dbUtil.GetFloat(dict, "battleTreasureY");
			entity.battleTreasure.z = dbUtil.GetFloat(dict, "battleTreasureZ");
			entity.bossHideWalk = dbUtil.GetInt(dict, "bossHideWalk") == 1;

			Add(entity );
		}
	}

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
	private void AddFromMsgPack(byte[] bytes){
		MsgPack.ObjectPacker packer = new MsgPack.ObjectPacker();
		bg_mast_raw[] rawArray = packer.Unpack<bg_mast_raw[]>(bytes);

		for(int i = 0, iMax = rawArray.Length; i < iMax; i++){
			entityBG entity = new entityBG();
			entity.SetFromRaw(rawArray[i]);
			Add(entity );
		}
	}

	public bool LoadMessagePack(string filename){

		CacheReader cacheReader = new CacheReader();
		cacheReader.Initialize(filename, eLOAD_PATH.COMMON, true);
		
		if(cacheReader.Exist()){
			Clear();
			AddFromMsgPack(cacheReader.GetAllBytes());
			cacheReader.Terminate();
			return true;
		}
		cacheReader.Terminate();
		return false;
	}
}
