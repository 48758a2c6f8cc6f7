/*
 * Stores effect definitions keyed by id, loaded either from a JSON text file or from a MessagePack
 * cache and exposed through Get, Is and the dict accessor. Both loaders convert each row into an
 * entityEffect and pass it to Add, where a repeated id replaces the earlier entry. Get tolerates
 * null or unknown ids by returning null.
 */
using System.Collections.Generic;
using UnityEngine;

// ==============================
//! DataBase用Entity
// 作る時はお約束でilcs用の__const.hに書くこと！
// ==============================
public class entityEffect 
{
	// コンストラクタ
	public entityEffect(){
	}
	
	public string id;
	public int		basePos;
	public Vector3 	offset;
	public string 	nodeName;
	public float 	delay;
	public float 	centerDelay;
	public bool 	loop;

	// MsgPackのraw→entity
	public void SetFromRaw(effect_mast_raw raw){
		this.id = raw.id;
		this.basePos = (int)raw.basePos;
		// The raw path builds a fresh Vector3, while the JSON path writes each component into the
		// default zero vector instead.
		this.offset = new Vector3(raw.offsetX, raw.offsetY, raw.offsetZ);
		this.delay = raw.delay;
		this.centerDelay = raw.centerDelay;
		this.loop = raw.loop;
		this.nodeName = raw.nodeName;
	}
	
}

/*
=======================
=======================
*/
public class dbEffect : SingletonMonoBehaviour<dbEffect> {
	
	public static readonly string NoneID = "ef_hit_normal";

	// キャッシュ用バージョン番号。キャッシュのエントリ部が変更になったらここを変更すればキャッシュをリセットする。
	const int version	= 1;
	
	Dictionary<string, entityEffect> m_cache = new Dictionary<string, entityEffect>();
	public Dictionary<string, entityEffect> dict { get { return m_cache; } }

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

	public bool Is(string id){
		// id must not be null, because Dictionary.ContainsKey throws ArgumentNullException for a
		// null key; Get, by contrast, checks for null first.
		if(m_cache.ContainsKey(id)) return true;
		return false;
	}

	public void Add(entityEffect entity){
		// Uses indexer assignment, so a duplicate id overwrites silently; for two rows with the
		// same id, the last one loaded wins.
		m_cache[entity.id] = entity;
	}
	
	// ------------------------------------

	public entityEffect Get(string id){
		if( id != null && m_cache.ContainsKey( id ) )
		{
			return m_cache[id];
		}
		return null;
	}
	// ------------------------------------

	public void Del(string id){
		// Removing an absent id does nothing.
		if(m_cache.ContainsKey(id)){
			m_cache.Remove(id);	
		}
	}
	// ------------------------------------
	
	private void AddFromJson(string text){

		List<object> list = MiniJSON.Json.Deserialize(text) as List<object>;
		// A text that does not deserialize to a list leaves list null, and list.Count then throws.
		int cnt = list.Count;
		for(int i = 0; i < cnt; i++) {
			Dictionary<string, System.Object> dict = list[i] as Dictionary<string, System.Object>;
			
			entityEffect entity = new entityEffect();
			entity.id			= dbUtil.GetString(dict,	"id");
			entity.basePos		= dbUtil.GetInt(dict,		"basePos");
			entity.offset.x		= dbUtil.GetFloat(dict,		"offsetX");
			entity.offset.y		= dbUtil.GetFloat(dict,		"offsetY");
			entity.offset.z		= dbUtil.GetFloat(dict,		"offsetZ");
			entity.nodeName		= dbUtil.GetString(dict,	"nodeName");
			entity.delay		= dbUtil.GetFloat(dict,		"delay");
			entity.centerDelay	= dbUtil.GetFloat(dict,		"centerDelay");
			entity.loop			= dbUtil.GetBool(dict,		"loop");
			
			Add(entity );
		}
	}
	// ------------------------------------
	
	// キャッシュデータ読込
	public bool LoadCache(string filename){
		// Clearing happens before the existence check, so a missing JSON file leaves the cache
		// empty.
		Clear();
		
		string path = ExternalUtil.CreateFullpath(filename, eLOAD_PATH.COMMON, false);
		TextReader reader = new TextReader(path, filename);
		if (reader.Exist()) {
			AddFromJson(reader.text);
			return true;
		}
		return false;
	}
	// ------------------------------------
	// 高速キャッシュ用に変更
	private void AddFromMsgPack(byte[] bytes)
	{
		MsgPack.ObjectPacker packer = new MsgPack.ObjectPacker();
		effect_mast_raw[] rawArray = packer.Unpack<effect_mast_raw[]>(bytes);
		
		for(int i = 0, iMax = rawArray.Length; i < iMax; i++){
			entityEffect entity = new entityEffect();
			entity.SetFromRaw(rawArray[i]);
			Add(entity );
		}
	}
	
	public bool LoadMessagePack(string filename){
		
		CacheReader cacheReader = new CacheReader();
		cacheReader.Initialize(filename, eLOAD_PATH.COMMON, true);
		
		if(cacheReader.Exist()){
			// Here clearing happens only after the file is found, so a missing cache file keeps
			// the previous entries.
			Clear();
			AddFromMsgPack(cacheReader.GetAllBytes());
			cacheReader.Terminate();
			return true;
		}
		cacheReader.Terminate();
		return false;
	}
}
