/*
 * Loads trigger skill records from a master file, either JSON text or MessagePack bytes, into a
 * dictionary of entityTriggerSkill keyed by id, and answers lookups from it. LoadCache and
 * LoadMessagePack each empty the dictionary and refill it through Add, so a later load replaces
 * earlier entries instead of merging with them. Get falls back to the entry stored under NoneID
 * for ids it does not hold, so that entry has to be loaded before unknown ids are looked up. Awake
 * also fills a per-category table of wait effect names that entityTriggerSkill reads through the
 * singleton instance.
 */
using MiniJSON;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class dbTriggerSkill : SingletonMonoBehaviour<dbTriggerSkill>
{
    private const int version = 1;

    /// <summary>
    /// Key of the fallback entry that Get returns for a non-empty id missing from the cache.
    /// </summary>
    public static readonly string NoneID = "ac000";

    public static readonly string Prefix = "ac";

    public static readonly string itemSkillPrefix = "ITMT";

    public string debug_hitEffectName { get; set; }

    /// <summary>
    /// Maps each skill category to its pair of wait and wait-end effect names; Awake fills it with
    /// SHOT, ATK, BUILD, SPECIAL and SUPPORT, and entityTriggerSkill.GetWaitEffectName and
    /// GetWaitEndEffectName read it.
    /// </summary>
    public Dictionary<eSKILL_CATEGORY, SKILL_CATEGORY_DATA> dictSkillCategoryData = new Dictionary<eSKILL_CATEGORY, SKILL_CATEGORY_DATA>();

    /// <summary>
    /// Pure prefix test on the id string, independent of loaded data; id must not be null, since
    /// StartsWith is called on it.
    /// </summary>
    public static bool isTriggerSkill(string id)
    {
        if (id.StartsWith(Prefix) || id.StartsWith(itemSkillPrefix))
        {
            return true;
        }
        return false;
    }

    public static bool isItemSkill(string id)
    {
        return id.StartsWith(itemSkillPrefix);
    }

    private Dictionary<string, bool> m_lock = new Dictionary<string, bool>();

    private Dictionary<string, entityTriggerSkill> m_cache = new Dictionary<string, entityTriggerSkill>();

    /// <summary>
    /// Returns false for ids not in the cache instead of using the NoneID fallback that Get would
    /// apply, so an unknown id never reports the fallback entry's normalAtk flag.
    /// </summary>
    public static bool IsDefaultSkill(string id)
    {
        if (!instance.Is(id)) return false;
        return instance.Get(id).IsDefaultSkill();
    }

    /// <summary>
    /// Hands out the live cache object rather than a copy, so changes made through it affect Get
    /// and Is directly.
    /// </summary>
    public Dictionary<string, entityTriggerSkill> dict
    {
        get
        {
            return m_cache;
        }
    }

    public void Clear()
    {
        m_lock.Clear();
        m_cache.Clear();
    }

    protected override void Awake()
    {
        base.Awake();
        Clear();
        
        dictSkillCategoryData.Add(eSKILL_CATEGORY.SHOT,    new SKILL_CATEGORY_DATA("ef_wait01", "ef_wait05"));
        dictSkillCategoryData.Add(eSKILL_CATEGORY.ATK,     new SKILL_CATEGORY_DATA("ef_wait02", "ef_wait06"));
        dictSkillCategoryData.Add(eSKILL_CATEGORY.BUILD,   new SKILL_CATEGORY_DATA("ef_wait04", "ef_wait08"));
        dictSkillCategoryData.Add(eSKILL_CATEGORY.SPECIAL, new SKILL_CATEGORY_DATA("ef_wait03", "ef_wait07"));
        dictSkillCategoryData.Add(eSKILL_CATEGORY.SUPPORT, new SKILL_CATEGORY_DATA("ef_wait09", "ef_wait10"));
    }

    public bool Is(string id)
    {
        if (!string.IsNullOrEmpty(id) && m_cache.ContainsKey(id))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// A later entity with the same id overwrites the earlier one instead of throwing.
    /// </summary>
    public void Add(entityTriggerSkill entity)
    {
        m_cache[entity.id] = entity;
    }

    /// <summary>
    /// A null or empty id returns null; a missing non-empty id returns the NoneID entry, and throws
    /// KeyNotFoundException if that entry is absent as well.
    /// </summary>
    public entityTriggerSkill Get(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }
        if (m_cache.ContainsKey(id))
        {
            return m_cache[id];
        }
        return m_cache[NoneID];
    }

    public void Del(string id)
    {
        if (m_cache.ContainsKey(id))
        {
            m_cache.Remove(id);
        }
    }

    // =================================================================================
    // =================================================================================
    private void AddFromJson(string text)
    {
        // One SharedString instance serves every row of this load, and each string column passes
        // through its Get before being stored.
        SharedString shareText = new SharedString();

        var list = Json.Deserialize(text) as IList;
        // データが見つからない場合は即処理終了する。
        if (null == list)
        {
            return;
        }
        for (int i = 0, size = list.Count; i < size; ++i)
        {
            var data = list[i] as Dictionary<string, object>;
            var entity = new entityTriggerSkill();
            entity.id = dbUtil.GetString(data, "id", null);
            entity.skillOrb = dbUtil.GetInt(data, "skillOrb", 0);
            // A missing skillCategory defaults to SHOT, and a missing skillRank defaults to 1.
            entity.skillCategory = (eSKILL_CATEGORY)dbUtil.GetInt(data, "skillCategory", (int)eSKILL_CATEGORY.SHOT);
            entity.addInfo = dbUtil.GetInt(data, "addInfo", 0);
            entity.skillRank = dbUtil.GetInt(data, "skillRank", 1);
            entity.equipmentCategory = dbUtil.GetInt(data, "equipmentCategory", 0);
            entity.count = dbUtil.GetInt(data, "count", 0);
            // An absent maxLvCount takes the count read on the line above, so these two reads must
            // stay in this order.
            entity.maxLvCount = dbUtil.GetInt(data, "maxLvCount", entity.count);
            entity.fireEffectId = shareText.Get(dbUtil.GetString(data, "fireEffectId", null));
            entity.fireSeId = shareText.Get(dbUtil.GetString(data, "fireSeId", null));

            entity.effectId[0] = shareText.Get(dbUtil.GetString(data, "effectId", null));
            entity.effectId[1] = shareText.Get(dbUtil.GetString(data, "effectId2", null));
            entity.seId[0]     = shareText.Get(dbUtil.GetString(data, "seId", null));
            entity.seId[1]     = shareText.Get(dbUtil.GetString(data, "seId2", null));
            entity.damageSeId  = shareText.Get(dbUtil.GetString(data, "damageSeId", null));
            entity.atkType     = (eSKILL_ATK_TYPE)dbUtil.GetInt(data, "atkType", 0);
            entity.message[0]  = shareText.Get(dbUtil.GetString(data, "message", string.Empty));
            entity.message[1]  = shareText.Get(dbUtil.GetString(data, "message2", string.Empty));

            entity.actionGroup = dbUtil.GetInt(data, "actionGroup", 0);
            for (var j = 0; j < entityTriggerSkill.action_num; ++j)
            {
                // Reads the keys "actionId1" and "actionId2" into slots 0 and 1, since j + 1 is
                // appended.
                entity.actionId[j] = shareText.Get(dbUtil.GetString(data, "actionId" + (j + 1).ToString(), null));
            }

            // Stored as the source value times 100: a critical of 2 becomes 200, and the default
            // of 1 gives 100.
            entity.critical = dbUtil.GetInt(data, "critical", 1) * 100;
            entity.actionTime = dbUtil.GetFloat(data, "actionTime", 0f);
            entity.recastTime = dbUtil.GetFloat(data, "recastTime", 0f);
            // Same fallback as maxLvCount: an absent maxLvRecastTime takes the recastTime already
            // read.
            entity.maxLvRecastTime = dbUtil.GetFloat(data, "maxLvRecastTime", entity.recastTime);
            entity.expType = shareText.Get(dbUtil.GetString(data, "expType", null));
            entity.maxLv = dbUtil.GetInt(data, "maxLv", 0);
            entity.buildupExp = dbUtil.GetInt(data, "buildupExp", 0);

            // Stored one lower than the source value, so the default 0 becomes -1 and a source 3
            // becomes 2.
            entity.motionKind = dbUtil.GetInt(data, "motionKind", 0) - 1;

            var normalAtk = dbUtil.GetInt(data, "normalAtk", 0);
            if (normalAtk == 1)
            {
                entity.normalAtk = true;
            }
            else
            {
                entity.normalAtk = false;
            }

            // Id "ac001" is flagged as a normal attack whatever its normalAtk column holds.
            if (entity.id == "ac001")
            {
                entity.normalAtk = true;
            }
            // Only an addInfo of exactly 1 marks a guard skill; any other value, including the
            // default 0, does not.
            if (entity.addInfo == 1)
            {
                entity.isGuardSkill = true;
            }
            else
            {
                entity.isGuardSkill = false;
            }
            Add(entity);
        }
    }

    public bool LoadCache(string filename)
    {
        // Clears before checking that the file exists, so a missing file leaves the cache empty
        // and the method returns false.
        Clear();

        string path = ExternalUtil.CreateFullpath(filename, eLOAD_PATH.MASTER, false);
        var reader = new TextReader(path, filename);

        if (reader.Exist())
        {
            AddFromJson(reader.text);
            return true;
        }
        return false;
    }

    // ActiveSkillMast
    private void AddFromMsgPack(byte[] bytes)
    {
        // Each unpacked raw record becomes one entity through SetFromRaw, which applies the same
        // derived values as AddFromJson.
        var unpacker = new MsgPack.ObjectPacker();
        var data = unpacker.Unpack<active_skill_mast_raw[]>(bytes);

        for (int i = 0, size = data.Length; i < size; ++i)
        {
            var entity = new entityTriggerSkill();
            entity.SetFromRaw(data[i]);
            Add(entity);
        }
    }

    public bool LoadMessagePack(string filename)
    {
        CacheReader reader = new CacheReader();
        reader.Initialize(filename, eLOAD_PATH.MASTER, true);

        // Unlike LoadCache, this clears only when the file exists, so a missing file keeps the
        // previous entries; Terminate runs on both paths.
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
}
