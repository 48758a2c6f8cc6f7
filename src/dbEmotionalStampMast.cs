/*
 * Keeps the master data for emotional stamps, stored by id. It also keeps a list of the stamps
 * that are owned and a list of favorite ids. Loading reads either a JSON file or a MessagePack
 * cache, puts each record into the dictionary through Add, and appends records flagged as owned to
 * the owned list. Register and Registers can mark more records as owned later. UpdateFavorite
 * builds the favorite list from the ids it is given, or from the owned list when it is given none.
 * Awake creates every collection, so it must run before any other call.
 */
using System.Collections;
using System.Collections.Generic;
using MsgPack;
using MiniJSON;



public class dbEmotionalStampMast : SingletonMonoBehaviour<dbEmotionalStampMast>
{
	//----------------------------------------------------
	Dictionary<string, entityEmotionalStampMast> m_cache;
	/// <summary>
	/// Holds the same entity objects as m_cache, so a change to a register flag shows in both
	/// collections.
	/// </summary>
	List<entityEmotionalStampMast> m_have;

	/// <summary>
	/// Becomes true only after a parse finishes. LoadCache resets it to false first, but
	/// LoadMessagePack does not.
	/// </summary>
	bool m_valid;

	//----------------------------------------------------
	public List<string> emotionalStamp;

	//----------------------------------------------------
	public void Clear()
	{
		// Leaves emotionalStamp and m_valid unchanged.
		m_cache.Clear();
		m_have.Clear();
	}


	protected override void Awake()
	{
		base.Awake();
		m_cache = new Dictionary< string, entityEmotionalStampMast >();
		m_have = new List<entityEmotionalStampMast>();

		m_valid = false;

		emotionalStamp = new List<string>();
	}

	//----------------------------------------------------
	public bool IsValid()
	{
		return m_valid;
	}

	//----------------------------------------------------
	public void Add(entityEmotionalStampMast entity)
	{
		//------------------------------------------------
		if (!m_cache.ContainsKey(entity.id)) {
			// When an id appears twice, the first entity is kept and later ones are dropped.
			m_cache.Add(entity.id, entity);
		} else {
		}
	}


	//----------------------------------------------------
	public bool LoadCache(string filename)
	{
		// Resets before reading, so a missing file leaves IsValid false and both collections
		// empty.
		m_valid = false;
		Clear();

		string path = ExternalUtil.CreateFullpath(filename, eLOAD_PATH.COMMON, false);

		TextReader tr = new TextReader(path, filename);

		if (tr.Exist()) {
			AddFromJson(tr.text);
			return true;
		}

		return false;
	}


	//----------------------------------------------------
	void AddFromJson(string text)
	{
		// Expects a JSON array of objects. A missing key falls back to the default passed in:
		// null, 0.0f or 0.
		IList node_list = (IList)Json.Deserialize(text);

		foreach (IDictionary n in node_list) {
			entityEmotionalStampMast entity = new entityEmotionalStampMast();

			entity.id = dbUtil.GetString(n, "id", null);
			entity.fileName = dbUtil.GetString(n, "fileName", null);
			entity.anim = dbUtil.GetString(n, "anim", null);
			entity.seId = dbUtil.GetString(n, "seId", null);
			entity.delayTime = dbUtil.GetFloat(n, "delayTime", 0.0f);
			// Only a value of exactly 1 marks the stamp as owned; 0 or 2 both leave it not owned.
			entity.register = (dbUtil.GetInt(n, "have", 0) == 1) ? true : false;

			Add(entity);
			if (entity.register) {
				if (!m_have.Contains(entity)) {
					m_have.Add(entity);
				}
			}
		}

		m_valid = true;
	}


	//----------------------------------------------------
	void AddFromMsgPack(byte[] bytes)
	{
		MsgPack.ObjectPacker packer = new MsgPack.ObjectPacker();

		emotional_stamp_mast_raw[] raw = packer.Unpack<emotional_stamp_mast_raw[]>(bytes);

		foreach (emotional_stamp_mast_raw r in raw) {
			entityEmotionalStampMast entity = new entityEmotionalStampMast();

			entity.SetFromRaw(r);

			Add(entity);
			if (entity.register) {
				if (!m_have.Contains(entity)) {
					m_have.Add(entity);
				}
			}
		}

		m_valid = true;
	}


	//----------------------------------------------------
	public bool LoadMessagePack(string filename)
	{
		CacheReader cr = new CacheReader();

		cr.Initialize(filename, eLOAD_PATH.COMMON, true);

		// Clear runs only when the cache exists, so a missing cache keeps the data loaded earlier.
		if (cr.Exist()) {
			Clear();
			AddFromMsgPack(cr.GetAllBytes());
			cr.Terminate();

			return true;
		}

		cr.Terminate();

		return false;
	}


	//----------------------------------------------------
	public void Register(string id)
	{
		entityEmotionalStampMast entity;

		if (m_cache.TryGetValue(id, out entity)) {
			// Unknown ids are ignored. The flag check stops an entity from being added to m_have
			// twice.
			if (!entity.register) {
				entity.register = true;
				m_have.Add(entity);
			}
		}
	}


	//----------------------------------------------------
	public void Registers(IList list)
	{
		if (list != null) {
			// Each element is cast to string, so an element of another type throws
			// InvalidCastException.
			foreach (string id in list) {
				Register(id);
			}
		}
	}

	public void UpdateFavorite(IList list){
		emotionalStamp.Clear();
		bool noData = false;
		if ( list == null ) {
			noData = true;
		} else if(list.Count <= 0 ) {
			noData = true;
		}

		// For a null or empty list, takes up to 24 distinct ids from the owned list in sorted
		// order. If that throws, it falls back to 24 generated ids; for example, i = 7 gives
		// ITMP00007.
		if( noData == true ){
				List<entityEmotionalStampMast> haveArry = GetHave();
				if( haveArry == null ) return;
				try{
					for( var i = 0; i < haveArry.Count; i++ ){
						if( emotionalStamp.Count >= 24 ) break;
						if( ! emotionalStamp.Contains( haveArry[ i ].id ) ) emotionalStamp.Add( haveArry[ i ].id );
					}
				} catch {
					emotionalStamp.Clear();
					for( var i = 1; i <= 24; i++ ){
						var idx = string.Format("ITMP{0:00000}", i);
						emotionalStamp.Add( idx );
					}
				}
				return;
		}else {
			// Keeps the given ids in order and skips duplicates, with no limit of 24 here.
			foreach( string id in list){
				if( ! emotionalStamp.Contains( id ) ) emotionalStamp.Add( id );
			}
		}
	}
	//----------------------------------------------------
	public Dictionary<string, entityEmotionalStampMast> Get()
	{
		return m_cache;
	}


	//----------------------------------------------------
	public entityEmotionalStampMast Get(string id)
	{
		// Returns null if Awake has not run yet.
		if (m_cache == null) { return null; }

		entityEmotionalStampMast entity;
		if (m_cache.TryGetValue(id, out entity)) {
			return entity;
		}
		return null;
	}


	//----------------------------------------------------
	public List<entityEmotionalStampMast> GetHave()
	{
		if (m_have == null) { return null; }

		// Sorts the shared list in place with string.Compare, so the caller gets the live list,
		// not a copy.
		m_have.Sort((a, b) => { return string.Compare(a.id, b.id); });

		return m_have;
	}
}
