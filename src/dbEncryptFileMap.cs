using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using MsgPack;

/// <summary>
/// One file's record; fullpath is destPath and destName joined with "/".
/// </summary>
public class entityEncryptFileMap
{
    public string srcPath = null;
    public bool obfuscate = false;
    public bool encrypt = false;
    public byte priority;
    public string group;
    public string fullpath;	// パス付きファイル名
    public long size = 0;
    public string hash = null;
    public entityEncryptFileMap()
    {

    }

    public void SetFromRaw(cacheEncryptFileMap_raw raw)
    {
        this.srcPath = raw.srcPath;
        this.obfuscate = raw.obfuscate == 1;
        this.encrypt = raw.encrypt == 1;
        this.priority = (byte)raw.priority;
        this.group = raw.group;
        this.size = raw.size;
        this.hash = raw.hash;
        this.fullpath = raw.destPath + "/" + raw.destName;	// ファイル名を含む
    }
}


public class dbEncryptFileMap : SingletonMonoBehaviour<dbEncryptFileMap>
{
    /// <summary>
    /// Set true only by a successful LoadCache; Initialize sets it back to false.
    /// </summary>
    bool isAvailable = false;
    // key:無暗号化ファイル名(srcPath)
    public Dictionary<string, entityEncryptFileMap> m_cache = new Dictionary<string, entityEncryptFileMap>();
    /// <summary>
    /// Maps fullpath back to srcPath; when two entries share a fullpath, the first srcPath added is
    /// kept.
    /// </summary>
    private Dictionary<string, string> m_reverseCache = new Dictionary<string, string>();
    /// <summary>
    /// Sum of the size of every record read by AddFromJson or AddFromMsgPack, added before Add
    /// runs, so records that Add drops as duplicates are counted too.
    /// </summary>
    public long totalFileSize = 0;

    /// <summary>
    /// One set per eLOAD_FILEMAP value below MAX. The sets are created in Clear, so Clear must run
    /// before AddPriorityMap or GetPriorityMap; Start does this.
    /// </summary>
    private HashSet<string>[] filePriorityMap = new HashSet<string>[(int)eLOAD_FILEMAP.MAX];
    /// <summary>
    /// Accepts either a bare group name or the "group/"-prefixed key stored in the priority sets,
    /// so "group/ui" and "ui" give the same result. It scans every entry, skips those with a null
    /// or empty group, and collects the fullpath of each entry whose group matches exactly. It
    /// returns an empty array when nothing matches.
    /// </summary>
    public string[] GetGroupedFileID(string groupName)
    {
        if (groupName.StartsWith("group/"))
        {
            groupName = groupName.Substring("group/".Length);
        }
        int cnt = this.m_cache.Keys.Count;
        string[] keys = new string[cnt];
        this.m_cache.Keys.CopyTo(keys, 0);
        List<string> gKeys = new List<string>();
        for (int i = 0; i < cnt; ++i)
        {
            entityEncryptFileMap entity = this.m_cache[keys[i]];
            string g = entity.group;
            if (string.IsNullOrEmpty(g))
            {
                continue;
            }
            {
                if (g.Equals(groupName))
                {
                    gKeys.Add(entity.fullpath);
                }
            }
        }

        return gKeys.ToArray();
    }

    public bool IsAvailable()
    {
        return isAvailable;
    }

    /// <summary>
    /// Creates the priority sets on first use and empties them on later calls, along with both
    /// dictionaries, and resets totalFileSize; isAvailable is left as it is.
    /// </summary>
    public void Clear ()
	{
		m_cache.Clear();
        m_reverseCache.Clear();

        for (int i = 0; i < (int)eLOAD_FILEMAP.MAX; ++i)
        {
            if (filePriorityMap[i] == null)
            {
                filePriorityMap[i] = new HashSet<string>();
            }

            filePriorityMap[i].Clear();
        }
		totalFileSize = 0;
	}

	protected override void Awake ()
	{
		base.Awake ();
	}

	/// <summary>
	/// Order matters: Clear creates the priority sets that Initialize writes into.
	/// </summary>
	public void Start()
	{
        Clear();

        Initialize();
    }

	/// <summary>
	/// Seeds priority 1 with the fixed map-file path so it can be fetched before any map is loaded.
	/// The seed goes only into the priority map and not into m_cache, so Get and IsLoaded do not
	/// see it, and the next Clear removes it.
	/// </summary>
	public void Initialize()
	{
        // common_filemap.sを作る前に落ちる強制アップデーターを救済する
        entityEncryptFileMap entity = new entityEncryptFileMap() { srcPath = URL_API.EFM_PLAIN_DIR_NAME + URL_API.EFM_PLAIN_FILE_NAME, priority = 1, fullpath = URL_API.EFM_OBF_DIR_NAME + URL_API.EFM_OBF_FILE_NAME };
        AddPriorityMap(entity);
        isAvailable = false;
    }

    /// <summary>
    /// A null entity is ignored, and srcPath must be non-null because it is the dictionary key.
    /// Only the first entity per srcPath is kept; a later duplicate is dropped whole, reverse entry
    /// included.
    /// </summary>
    public void Add(entityEncryptFileMap entity)
    {
        if (entity == null) return;

        //  データが重複している場合は無視
        if (m_cache.ContainsKey(entity.srcPath))
        {
            return;
        }
        m_cache.Add(entity.srcPath, entity);
        // 逆引き
        if (!m_reverseCache.ContainsKey(entity.fullpath))
        {
            m_reverseCache.Add(entity.fullpath, entity.srcPath);
        }
    }

    /// <summary>
    /// A priority outside 0 to MAX-1 is skipped without notice. All files of one group share a
    /// single "group/&lt;name&gt;" key, so a group appears once per priority however many files it
    /// holds; the HashSet drops repeated paths.
    /// </summary>
    private void AddPriorityMap(entityEncryptFileMap entity)
    {
        int priority = (int)entity.priority;
        if (priority < 0 || (int)eLOAD_FILEMAP.MAX <= priority)
        {
            return;
        }

        if (entity.group == null) {
            string path = entity.fullpath;
            if (!filePriorityMap[priority].Add(path))
            {
            }
        }
        else
        {
            string gPath = "group/" + entity.group;
            if (!filePriorityMap[priority].Add(gPath))
            {
            }
        }

    }

    /// <summary>
    /// A null id returns null instead of reaching the dictionary.
    /// </summary>
    public entityEncryptFileMap Get(string id)
    {
        entityEncryptFileMap list = null;
        if (id != null && m_cache.TryGetValue(id, out list))
        {
            return list;
        }
        return null;
    }

    /// <summary>
    /// Inverse of Get: takes a fullpath and returns its srcPath, or null.
    /// </summary>
    public string GetReversePath(string enc_id)
    {
        string list = null;
        if (enc_id != null && m_reverseCache.TryGetValue(enc_id, out list))
        {
            return list;
        }
        return null;
    }

    /// <summary>
    /// Returns the live set, not a copy, so changes made by the caller change the map. Returns null
    /// for an out-of-range value.
    /// </summary>
    public HashSet<string> GetPriorityMap(eLOAD_FILEMAP priority)
    {
        if ((int)priority < 0 || ((int)eLOAD_FILEMAP.MAX) <= (int)priority)
        {
            return null;
        }

        return filePriorityMap[(int)priority];
    }

    /// <summary>
    /// Returns a live view of the dictionary values, which changes when entries are added or
    /// cleared.
    /// </summary>
    public Dictionary<string, entityEncryptFileMap>.ValueCollection GetAllItems()
    {
        if (m_cache != null)
        {
            return m_cache.Values;
        }
        return null;
    }


    public string GetFullpath(string path)
    {
        entityEncryptFileMap item = Get(path);
        if (item != null)
        {
            return item.fullpath;
        }
        return null;
    }

    /// <summary>
    /// Grouped entries return the shared key that AddPriorityMap stores. Example: group "ui" gives
    /// "group/ui", while an ungrouped entry returns its own fullpath.
    /// </summary>
    public string GetCacheFullpath(string path)
    {
        entityEncryptFileMap item = Get(path);
        if (item != null)
        {
            if (!string.IsNullOrEmpty(item.group))
            {
                string fpath = "group/" + item.group;
                return fpath;
            }
            return item.fullpath;
        }
        return null;
    }


    /// <summary>
    /// An unknown path returns 0, the same as a zero-size entry.
    /// </summary>
    public long GetFileSize(string path)
    {
        entityEncryptFileMap item = Get(path);
        if (item != null)
        {
            return item.size;
        }
        return 0;
    }

    // バンドルフォルダ以下のファイルサイズ取得
    public long GetTotalFileSize()
    {
        return totalFileSize;
    }

    // 難読化かどうかを判定
    public bool IsObfuscate(string path)
    {
        entityEncryptFileMap item = Get(path);
        if (item != null)
        {
            return item.obfuscate;
        }
        return false;
    }

    // 暗号化かどうかを判定
    public bool IsEncrypt(string path)
    {
        entityEncryptFileMap item = Get(path);
        if (item != null)
        {
            return item.encrypt;
        }
        return false;
    }

    /// <summary>
    /// Each list item is read with defaults: flags are false unless exactly 1, priority is 0, and
    /// size is 0. A missing destPath and destName gives fullpath "/". Group strings are pooled
    /// through SharedString. This method neither clears the tables first nor sets isAvailable.
    /// </summary>
    private void AddFromJson(string text)
    {
        SharedString strings = new SharedString();
        IList infoList = Json.Deserialize(text) as IList;

        int i;
        int max = infoList.Count;
        for (i = 0; i < max; ++i)
        {
            Dictionary<string, object> unit = infoList[i] as Dictionary<string, object>;

            entityEncryptFileMap entity = new entityEncryptFileMap();

            entity.srcPath = dbUtil.GetString(unit, "srcPath", null);
            entity.obfuscate = dbUtil.GetInt(unit, "obfuscate", 0) == 1 ? true : false;
            entity.encrypt = dbUtil.GetInt(unit, "encrypt", 0) == 1 ? true : false;
            entity.priority = dbUtil.GetByte(unit, "priority", 0);
            // groupの文字列を共有化する
            entity.group = strings.Get(dbUtil.GetString(unit, "group", null));

            string fname = dbUtil.GetString(unit, "destName", null);
            string fpath = dbUtil.GetString(unit, "destPath", null);
            entity.fullpath = fpath + "/" + fname;	// ファイル名を含む
            entity.size = dbUtil.GetLong(unit, "size", 0L);
            entity.hash = dbUtil.GetString(unit, "hash", null);

            // バンドルフォルダ以下のファイルサイズ
            totalFileSize += entity.size;

            Add(entity);
            AddPriorityMap(entity);
        }

        infoList = null;
    }

    /// <summary>
    /// Only a successful load marks the map available; a failed load leaves the existing tables and
    /// flag unchanged.
    /// </summary>
    public bool LoadCache(string filename)
	{
		if (LoadMessagePack(filename))
        {
            isAvailable = true;
            return true;
        }
		return false;
	}

	/// <summary>
	/// Rows are added in array order, so when two rows share a srcPath, the earlier row wins in
	/// m_cache.
	/// </summary>
	private void AddFromMsgPack(byte[] bytes)
	{
		ObjectPacker packer = new ObjectPacker();
		cacheEncryptFileMap_raw[] infos = packer.Unpack<cacheEncryptFileMap_raw[]>(bytes);
		entityEncryptFileMap entity;

		int i;
		int max = infos.Length;
		for (i = 0; i < max; ++i)
		{
			entity = new entityEncryptFileMap();
			entity.SetFromRaw(infos[i]);

            // バンドルフォルダ以下のファイルサイズ
            totalFileSize += entity.size;

            Add(entity);
            AddPriorityMap(entity);
        }
	}

	/** MsgPack版 */
	public bool LoadMessagePack(string filename)
	{
        // Clear runs only when the file exists, so a missing file keeps the previous data.
        // Terminate is called on both paths.
        CacheReader reader = new CacheReader();
        reader.Initialize_efm(filename, eLOAD_PATH.COMMON);
        if (reader.Exist())
		{
			Clear();
			AddFromMsgPack(reader.GetAllBytes());
            reader.Terminate();
            return true;
		}
        reader.Terminate();
		return false;
    }

    /// <summary>
    /// True once m_cache holds any entry; the Initialize seed does not count.
    /// </summary>
    public bool IsLoaded()
    {
        return m_cache.Count > 0;
    }
}
