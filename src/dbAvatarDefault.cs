/*
 * Holds preset avatar records and builds them from either JSON dictionaries (SetEntity) or raw
 * binary rows (SetEntityFromRaw). Each loader fills the character fields and then all seven
 * equipment slots: it starts each slot from its part's none id, raises the level by a buildup
 * value and merges skill overrides into the item's default skills. Loading also records party ids
 * taken from entity ids in listPartyName, which GetPartyData then uses to return the members in
 * order. AddToUnique, AddToUniqueNoSession, AllRemoveEquipment and CreateAvatarDesc dereference
 * every slot, so they need an entity a loader has filled, or a clone made by Duplicate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// A preset avatar party member; ids of the form P + six digits + _ + digit link it to a party,
/// e.g. "P000123_2" is member 2 of "P000123".
/// </summary>
public class entityAvatarDefault : entityTemplate
{
    /// <summary>
    /// Also the grouping key: both loaders pass this value's decimal string to AddIDList, so a
    /// scene change moves the entity to another group.
    /// </summary>
    public byte scene; // 初期アバターの登場シーン(0:Hello 1:先輩と、2:タマゴ)
    public string name; // 初期アバターに付与するスタッフ名
    public int level; // 初期アバターのレベル
    /// <summary>
    /// Only an exact match with eSEX.MALE selects the male base model in CreateAvatarDesc; every
    /// other value uses the other model.
    /// </summary>
    public int sex; // 性別
    public int hair; // 髪型
    /// <summary>
    /// hairColorType, skinColorType, decalColorType, hair and face are passed unchanged into
    /// AvatarBase.DESC, so their ranges must be ones that type accepts.
    /// </summary>
    public int hairColorType; // 髪色
    public int face; // 顔の種類
    public int skinColorType; // 肌色
    public int decalColorType; // 刺青の色 
    /// <summary>
    /// Loaded and copied by Duplicate, but not read by any other method here.
    /// </summary>
    public int job; // 職種

    /// <summary>
    /// Set to true by both AddToUnique variants and never reset in this class; Duplicate does not
    /// copy it, so a clone starts false.
    /// </summary>
    public bool isAdded = false;

    // 装備スロット
    private EquipmentInstance[] equipSlots = new EquipmentInstance[(int)eEQUIPMENT_SLOT.NUM];
    /// <summary>
    /// Each slot property reads and writes one cell of equipSlots by its eEQUIPMENT_SLOT index, so
    /// the properties, GetEquipmentId, CreateAvatarDesc and Duplicate all work on the same
    /// instances. Cells stay null until a loader assigns them.
    /// </summary>
    public EquipmentInstance weapon //装備スロット「武器」
    {
        get { return equipSlots[(int)eEQUIPMENT_SLOT.WEAPON]; }
        set { equipSlots[(int)eEQUIPMENT_SLOT.WEAPON] = value; }
    }
    public EquipmentInstance shield //装備スロット「盾・特殊武器」
    { 
        get { return equipSlots[(int)eEQUIPMENT_SLOT.SHIELD]; }
        set { equipSlots[(int)eEQUIPMENT_SLOT.SHIELD] = value; }
    }
    public EquipmentInstance head //装備スロット「頭」
    { 
        get { return equipSlots[(int)eEQUIPMENT_SLOT.HEAD]; }
        set { equipSlots[(int)eEQUIPMENT_SLOT.HEAD] = value; }
    }
    public EquipmentInstance upper //装備スロット「上半身」
    { 
        get { return equipSlots[(int)eEQUIPMENT_SLOT.UPPER]; }
        set { equipSlots[(int)eEQUIPMENT_SLOT.UPPER] = value; }
    }
    public EquipmentInstance lower //装備スロット「下半身」
    {
        get { return equipSlots[(int)eEQUIPMENT_SLOT.LOWER]; }
        set { equipSlots[(int)eEQUIPMENT_SLOT.LOWER] = value; }
    }
    public EquipmentInstance accessory1 // アクセサリ1
    {
        get { return equipSlots[(int)eEQUIPMENT_SLOT.ACCESSORY1]; }
        set { equipSlots[(int)eEQUIPMENT_SLOT.ACCESSORY1] = value; }
    }
    public EquipmentInstance accessory2 // アクセサリ2
    {
        get { return equipSlots[(int)eEQUIPMENT_SLOT.ACCESSORY2]; }
        set { equipSlots[(int)eEQUIPMENT_SLOT.ACCESSORY2] = value; }
    }

    /// <summary>
    /// 指定した装備スロットインデックスの装備IDを取得（未装備ならばNullを返却。引数が不正ならExceptionを投げる）
    /// </summary>
    /// <param name="slot">装備スロットインデックス</param>
    /// <returns></returns>
    public string GetEquipmentId(eEQUIPMENT_SLOT slot)
    {
        // The enum is cast to an int and used as the index directly, so a value outside the array,
        // such as NUM itself, raises IndexOutOfRangeException.
        var data = equipSlots[(int)slot];
        // Null is returned only for an unassigned slot; a filled slot returns its id as stored,
        // which may be a none id set by a loader.
        return data == null ? null : data.id;
    }

    /// <summary>
    /// 指定した装備情報が武器であるかチェック
    /// </summary>
    /// <param name="equip">装備情報</param>
    /// <returns></returns>
    private bool IsWeapon(EquipmentInstance equip)
    {
        // Compares references, so only the very instance held in the weapon slot counts, not an
        // equal copy.
        return equip == weapon;
    }


	/// <summary>
	/// Coroutine that registers each equipment slot through that slot's own AddToUnique coroutine,
	/// passing userId and local through unchanged, and then marks this avatar as added.
	/// </summary>
	public IEnumerator AddToUnique(string userId, bool local = false)
	{
		entityAvatarDefault a = this;
		{
			// Only the current user's avatar waits for the equipment coroutines; others start them
			// and return at once.
			bool exec = (userId == dbUser.instance.GetUserCode());

			// One Coroutine handle per slot, kept so that the wait loop below can yield on each
			// one in turn.
			int maxCount = (int)(eEQUIPMENT_SLOT.NUM);
			Coroutine[] corList = new Coroutine[maxCount];

			// Every slot must be filled before this call; a null slot throws here.
			corList[0] = CoroutineMng.Start(a.weapon.AddToUnique(userId, local));
			// All seven coroutines are started before any is awaited, so they run side by side;
			// they start in slot order but may finish in any order.
			corList[1] = CoroutineMng.Start(a.shield.AddToUnique(userId, local));
			corList[2] = CoroutineMng.Start(a.head.AddToUnique(userId, local));
			corList[3] = CoroutineMng.Start(a.upper.AddToUnique(userId, local));
			corList[4] = CoroutineMng.Start(a.lower.AddToUnique(userId, local));
			corList[5] = CoroutineMng.Start(a.accessory1.AddToUnique(userId, local));
			corList[6] = CoroutineMng.Start(a.accessory2.AddToUnique(userId, local));

			//自分のみ 待つ
			if (exec) { for (int i = 0; i < maxCount; ++i) { yield return corList[i]; } }

			// For another user's avatar this is set before the started coroutines have finished.
			a.isAdded = true;
		}
	}

    /// <summary>
    /// Synchronous form of AddToUnique: each slot's AddToUniqueNoSession runs to completion in slot
    /// order. A null slot throws before isAdded is reached.
    /// </summary>
    public void AddToUniqueNoSession(string userId, bool local = false)
    {
        entityAvatarDefault a = this;
        a.weapon.AddToUniqueNoSession(userId, local);
        a.shield.AddToUniqueNoSession(userId, local);
        a.head.AddToUniqueNoSession(userId, local);
        a.upper.AddToUniqueNoSession(userId, local);
        a.lower.AddToUniqueNoSession(userId, local);
        a.accessory1.AddToUniqueNoSession(userId, local);
        a.accessory2.AddToUniqueNoSession(userId, local);
        // Reached only if all seven calls returned without throwing.
        a.isAdded = true;
    }

    /// <summary>
    /// 装備全解除
    /// </summary>
    public void AllRemoveEquipment()
    {
        // 全部の装備を「装備無し」に所持している装備に設定
        // 武器のみ属性ソードの有無によってパラメータが異なるため
        this.weapon.InitDefaultData(Earth.Equip.GetNoneId(eEQUIPMENT_PART.WEAPON), true);
        // Only the weapon reset passes true as the second argument; every other part passes false.
        // The loaders use the same flags, so a reset slot starts like a freshly loaded empty one.
        this.shield.InitDefaultData(Earth.Equip.GetNoneId(eEQUIPMENT_PART.SHIELD), false);
        this.head.InitDefaultData(Earth.Equip.GetNoneId(eEQUIPMENT_PART.HEAD), false);
        this.upper.InitDefaultData(Earth.Equip.GetNoneId(eEQUIPMENT_PART.UPPER), false);
        this.lower.InitDefaultData(Earth.Equip.GetNoneId(eEQUIPMENT_PART.LOWER), false);
        // Both accessory slots reset to the same ACCESSORY none id, as there is only one accessory
        // part.
        this.accessory1.InitDefaultData(Earth.Equip.GetNoneId(eEQUIPMENT_PART.ACCESSORY), false);
        this.accessory2.InitDefaultData(Earth.Equip.GetNoneId(eEQUIPMENT_PART.ACCESSORY), false);
    }


    /// <summary>
    /// アバターイメージ情報を作成する
    /// </summary>
    /// <returns></returns>
    public AvatarBase.DESC CreateAvatarDesc()
    {
        // This is the live array, not a copy, so the loop reads the current slot instances,
        // including any changed through the properties.
        EquipmentInstance[] arInst = this.equipSlots;
        int registedMax = arInst.Length;
        // Holds one item id per slot, in slot order; DESC receives the array in that same order.
        string[] registedEquip = new string[registedMax];

        for (int i = 0; i < registedMax; ++i)
        {
            // Slots are walked in eEQUIPMENT_SLOT order and index i is cast back to the slot; an
            // empty id maps to that slot's none item, and a null slot throws.
            registedEquip[i] = string.IsNullOrEmpty(arInst[i].id) ? Earth.Equip.GetNoneItemId((eEQUIPMENT_SLOT)i) : Earth.Item.GetItemId(arInst[i].id);
        }

        // Example: sex equal to (int)eSEX.MALE gives "plb_0000"; any other value, including one
        // out of range, gives "plg_0000".
        bool isMale = (this.sex == (int)eSEX.MALE);
        // The base model is picked from sex alone: "plb_0000" for male, "plg_0000" for anything
        // else.
        AvatarBase.DESC desc = new AvatarBase.DESC(isMale ? "plb_0000" : "plg_0000", this.sex, this.skinColorType, this.hairColorType, this.decalColorType, this.hair, this.face, registedEquip, false);

        return desc;
    }

    public entityAvatarDefault Duplicate()
    {
        // The new object gets its own equipSlots array from the field initializer, so the clone
        // never shares the array with the original.
        entityAvatarDefault clone = new entityAvatarDefault();
        // id and isAdded are not assigned below, so the clone keeps their defaults rather than the
        // source values.
        clone.scene = this.scene;
        clone.name = this.name;
        clone.level = this.level;
        clone.sex = this.sex;
        clone.hair = this.hair;
        clone.hairColorType = this.hairColorType;
        clone.face = this.face;
        clone.skinColorType = this.skinColorType;
        clone.decalColorType = this.decalColorType;
        clone.job = this.job;

        // Each slot is duplicated, so changing the clone's equipment leaves the original
        // untouched.
        for (int i = 0, len = this.equipSlots.Length; i < len; ++i)
        {
            // Cleared first so that a null source slot leaves a null clone slot.
            clone.equipSlots[i] = null;
            if (this.equipSlots[i] != null)
            {
                // How deep the copy goes depends on EquipmentInstance.Duplicate; the slot array
                // itself is fresh either way.
                clone.equipSlots[i] = this.equipSlots[i].Duplicate();
            }
        }

        // The clone is not registered anywhere; callers own it.
        return clone;
    }
}


// アバターパーティ初期装備情報データベース
public class dbAvatarDefault : dbTemplate<dbAvatarDefault, entityAvatarDefault, avatar_default_mast_raw>
{
    /// <summary>
    /// Party ids such as "P000123", kept in first-seen order. Both loaders fill it and GetPartyData
    /// reads it; nothing in this class clears it.
    /// </summary>
    public List<string> listPartyName = new List<string>();

    public dbAvatarDefault()
    {
        cacheFileName = "cacheAvatarDefault";
    }

    // Partyにおける、すべてのアバター情報を取得
    public entityAvatarDefault[] GetPartyData(string partyId)
    {
        // Returns MAX_MEMBER entries for a known party, or null for an unknown one; missing
        // members stay as whatever Get returns.
        int partyNum = (int)eAvatarParty.MAX_MEMBER;
        // An unknown party id returns null without building an array.
        if (listPartyName.Contains(partyId))
        {
            // Find returns the list entry equal to partyId, so party holds the same text as
            // partyId whenever Contains passed.
            string party = listPartyName.Find((string temp) => { return temp == partyId; });
            if (party != null)
            {
                // One cell per member index from 1 to MAX_MEMBER; ids whose member digit exceeds
                // that count are never read here.
                entityAvatarDefault[] entity = new entityAvatarDefault[partyNum];
                for (int i = 0; i < partyNum; i++)
                {
                    // Members are looked up by one-based index, e.g. party "P000123" reads
                    // "P000123_1", "P000123_2" and so on.
                    entity[i] = Get(party + "_" + (i + 1));
                }
                return entity;
            }
        }
        return null;
    }

    // json->エンティティ
    protected override void SetEntity(entityAvatarDefault entity, Dictionary<string, object> dict)
	{
		// id is read first because the party detection at the end of this method matches against
		// it; a null id skips that step.
		entity.id					=	dbUtil.GetString(dict, "id");
        entity.name					=	dbUtil.GetString(dict, "name");
        // scene has no explicit default, so a missing key takes GetByte's own fallback and the
        // entity is filed under that value.
        entity.scene				=	dbUtil.GetByte(dict, "scene");
        // When a key is absent, level, hair, face and job fall back to 1 and sex to male.
        entity.level                =   dbUtil.GetInt(dict, "level", 1);
        // The byte reads widen into int fields; the defaults apply only when the key is absent,
        // not when its value is 0.
        entity.sex                  =   dbUtil.GetByte(dict, "sex", (byte)eSEX.MALE);
        entity.hair                 =   dbUtil.GetByte(dict, "hair", (byte)1);
        // hairColorType, skinColorType and decalColorType have no explicit default, unlike hair
        // and face.
        entity.hairColorType        =   dbUtil.GetByte(dict, "hairColorType");
        entity.face                 =   dbUtil.GetByte(dict, "face", (byte)1);
        entity.skinColorType        =   dbUtil.GetByte(dict, "skinColorType");
        entity.decalColorType       =   dbUtil.GetByte(dict, "decalColorType");
        entity.job                  =   dbUtil.GetByte(dict, "job", (byte)1);

        // 装備初期化
        {
            // 装備「武器」
            {
                // Key prefix for this slot: the JSON keys read are weapon, weaponBuildup,
                // weaponSkillId1 to 6 and weaponSkillLevel1 to 6.
                string paramEquipmentWeapon = "weapon";
                // A new instance for each entity, so entities never share equipment objects.
                EquipmentInstance weaponData = new EquipmentInstance();
                // A missing weapon key falls back to the weapon none id. Only the weapon slot
                // passes true, as AllRemoveEquipment also does.
                weaponData.InitDefaultData(dbUtil.GetString(dict, paramEquipmentWeapon, Earth.Equip.GetNoneId(eEQUIPMENT_PART.WEAPON)), true);

                // あり なら追加情報をセット
                if (!weaponData.isEmpty)
                {
                    // ビルドアップ
                    int buildup = dbUtil.GetInt(dict, paramEquipmentWeapon + "Buildup", -1);
                    // The buildup only raises the level; a value of -1 (key absent) or one at or
                    // below the item's default leaves it unchanged.
                    if (buildup >= 0 && buildup > weaponData.level)
                    {
                        // Example: default level 2 with weaponBuildup 5 gives level 5;
                        // weaponBuildup 1 leaves level 2.
                        weaponData.level = buildup;
                    }

                    // 基礎パラメータ、属性ソードは計算処理が必要なため、dbEquipmentWeaponに依存させず外部の計算用データベースにて処理

                    // スキルはパラメータで取得し検査後、付与するだけ
                    string[] paramEquipmentWeaponSkillId = new string[] { paramEquipmentWeapon + "SkillId1", paramEquipmentWeapon + "SkillId2", paramEquipmentWeapon + "SkillId3", paramEquipmentWeapon + "SkillId4", paramEquipmentWeapon + "SkillId5", paramEquipmentWeapon + "SkillId6" };
                    // Weapon skill keys are numbered 1 to 6. In the protector slots below, the
                    // first key has no digit, e.g. shieldSkillId then shieldSkillId2.
                    string[] paramEquipmentWeaponSkillLevel = new string[] { paramEquipmentWeapon + "SkillLevel1", paramEquipmentWeapon + "SkillLevel2", paramEquipmentWeapon + "SkillLevel3", paramEquipmentWeapon + "SkillLevel4", paramEquipmentWeapon + "SkillLevel5", paramEquipmentWeapon + "SkillLevel6" };

                    // スキル内容変更
                    ParseEquipmentSkill(dict, (int)GAMEDEFINE.EQUIPMENT_SKILL_NUM_MAX, paramEquipmentWeaponSkillId, paramEquipmentWeaponSkillLevel, weaponData.skills);
                }

                // 装備整合セット
                entity.weapon = weaponData;
            }

            // 装備「盾・特殊武器」
            {
                // Keys read: shield, shieldBuildup, shieldSkillId, shieldSkillId2,
                // shieldSkillLevel and shieldSkillLevel2.
                string paramEquipmentShield = "shield";
                EquipmentInstance shieldData = new EquipmentInstance();
                // false matches the flag AllRemoveEquipment uses for this part.
                shieldData.InitDefaultData(dbUtil.GetString(dict, paramEquipmentShield, Earth.Equip.GetNoneId(eEQUIPMENT_PART.SHIELD)), false);

                // あり なら追加情報をセット
                if (!shieldData.isEmpty)
                {
                    // ビルドアップ
                    int buildup = dbUtil.GetInt(dict, paramEquipmentShield + "Buildup", -1);
                    // Same rule as the weapon: e.g. default level 3 with shieldBuildup 5 gives 5,
                    // while shieldBuildup 2 keeps 3.
                    if (buildup >= 0 && buildup > shieldData.level)
                    {
                        shieldData.level = buildup;
                    }

                    // スキルはパラメータで取得し検査後、付与するだけ
                    string[] paramEquipmentShieldSkillId = new string[] { paramEquipmentShield + "SkillId", paramEquipmentShield + "SkillId2" };
                    // ParseEquipmentSkill reads EQUIPMENT_PROTECTOR_SKILL_NUM_MAX entries from
                    // these two-entry arrays, so that constant must not exceed their length.
                    string[] paramEquipmentShieldSkillLevel = new string[] { paramEquipmentShield + "SkillLevel", paramEquipmentShield + "SkillLevel2" };
                    // Skills in shieldData.skills are changed in place; slots without a skill and
                    // without an id key stay null.
                    ParseEquipmentSkill(dict, (int)GAMEDEFINE.EQUIPMENT_PROTECTOR_SKILL_NUM_MAX, paramEquipmentShieldSkillId, paramEquipmentShieldSkillLevel, shieldData.skills);
                }

                // 装備整合セット
                entity.shield = shieldData;
            }

            // 装備「頭」
            {
                // Same steps as the shield block, with every key prefixed head.
                string paramEquipmentHead = "head";
                EquipmentInstance headData = new EquipmentInstance();
                // A missing head key falls back to the HEAD none id, which isEmpty then uses to
                // skip buildup and skills.
                headData.InitDefaultData(dbUtil.GetString(dict, paramEquipmentHead, Earth.Equip.GetNoneId(eEQUIPMENT_PART.HEAD)), false);

                // あり なら追加情報をセット
                if (!headData.isEmpty)
                {
                    // ビルドアップ
                    int buildup = dbUtil.GetInt(dict, paramEquipmentHead + "Buildup", -1);
                    // Buildup only raises the level, as for the other slots.
                    if (buildup >= 0 && buildup > headData.level)
                    {
                        headData.level = buildup;
                    }

                    // スキルはパラメータで取得し検査後、付与するだけ
                    string[] paramEquipmentHeadSkillId = new string[] { paramEquipmentHead + "SkillId", paramEquipmentHead + "SkillId2" };
                    string[] paramEquipmentHeadSkillLevel = new string[] { paramEquipmentHead + "SkillLevel", paramEquipmentHead + "SkillLevel2" };
                    // Uses the same two-key naming as the shield: headSkillId and headSkillId2.
                    ParseEquipmentSkill(dict, (int)GAMEDEFINE.EQUIPMENT_PROTECTOR_SKILL_NUM_MAX, paramEquipmentHeadSkillId, paramEquipmentHeadSkillLevel, headData.skills);
                }

                // 装備整合セット
                entity.head = headData;
            }

            // 装備「上半身」
            {
                // Same steps as the shield block, with every key prefixed upper.
                string paramEquipmentUpper = "upper";
                EquipmentInstance upperData = new EquipmentInstance();
                // A missing upper key falls back to the UPPER none id.
                upperData.InitDefaultData(dbUtil.GetString(dict, paramEquipmentUpper, Earth.Equip.GetNoneId(eEQUIPMENT_PART.UPPER)), false);

                // あり なら追加情報をセット
                if (!upperData.isEmpty)
                {
                    // ビルドアップ
                    int buildup = dbUtil.GetInt(dict, paramEquipmentUpper + "Buildup", -1);
                    if (buildup >= 0 && buildup > upperData.level)
                    {
                        upperData.level = buildup;
                    }

                    // スキルはパラメータで取得し検査後、付与するだけ
                    string[] paramEquipmentUpperSkillId = new string[] { paramEquipmentUpper + "SkillId", paramEquipmentUpper + "SkillId2" };
                    string[] paramEquipmentUpperSkillLevel = new string[] { paramEquipmentUpper + "SkillLevel", paramEquipmentUpper + "SkillLevel2" };
                    // Merge rules are those of ParseEquipmentSkill, applied to upperData.skills.
                    ParseEquipmentSkill(dict, (int)GAMEDEFINE.EQUIPMENT_PROTECTOR_SKILL_NUM_MAX, paramEquipmentUpperSkillId, paramEquipmentUpperSkillLevel, upperData.skills);
                }

                // 装備整合セット
                entity.upper = upperData;
            }

            // 装備「下半身」
            {
                // Same steps as the shield block, with every key prefixed lower.
                string paramEquipmentLower = "lower";
                EquipmentInstance lowerData = new EquipmentInstance();
                // A missing lower key falls back to the LOWER none id.
                lowerData.InitDefaultData(dbUtil.GetString(dict, paramEquipmentLower, Earth.Equip.GetNoneId(eEQUIPMENT_PART.LOWER)), false);

                // あり なら追加情報をセット
                if (!lowerData.isEmpty)
                {
                    // ビルドアップ
                    int buildup = dbUtil.GetInt(dict, paramEquipmentLower + "Buildup", -1);
                    if (buildup >= 0 && buildup > lowerData.level)
                    {
                        lowerData.level = buildup;
                    }

                    // スキルはパラメータで取得し検査後、付与するだけ
                    string[] paramEquipmentLowerSkillId = new string[] { paramEquipmentLower + "SkillId", paramEquipmentLower + "SkillId2" };
                    string[] paramEquipmentLowerSkillLevel = new string[] { paramEquipmentLower + "SkillLevel", paramEquipmentLower + "SkillLevel2" };
                    // Merge rules are those of ParseEquipmentSkill, applied to lowerData.skills.
                    ParseEquipmentSkill(dict, (int)GAMEDEFINE.EQUIPMENT_PROTECTOR_SKILL_NUM_MAX, paramEquipmentLowerSkillId, paramEquipmentLowerSkillLevel, lowerData.skills);
                }

                // 装備整合セット
                entity.lower = lowerData;
            }

            // 装備「アクセサリ1」
            {
                // Keys read: accessory1, accessory1Buildup, accessory1SkillId, accessory1SkillId2
                // and the matching level keys.
                string paramEquipmentAccessory1 = "accessory1";
                EquipmentInstance accessory1Data = new EquipmentInstance();
                // The fallback is the shared ACCESSORY none id, so an absent accessory1 and an
                // absent accessory2 start from the same item.
                accessory1Data.InitDefaultData(dbUtil.GetString(dict, paramEquipmentAccessory1, Earth.Equip.GetNoneId(eEQUIPMENT_PART.ACCESSORY)), false);

                // あり なら追加情報をセット
                if (!accessory1Data.isEmpty)
                {
                    // ビルドアップ
                    int buildup = dbUtil.GetInt(dict, paramEquipmentAccessory1 + "Buildup", -1);
                    if (buildup >= 0 && buildup > accessory1Data.level)
                    {
                        accessory1Data.level = buildup;
                    }

                    // スキルはパラメータで取得し検査後、付与するだけ
                    string[] paramAccessory1SkillId = new string[] { paramEquipmentAccessory1 + "SkillId", paramEquipmentAccessory1 + "SkillId2" };
                    string[] paramAccessory1SkillLevel = new string[] { paramEquipmentAccessory1 + "SkillLevel", paramEquipmentAccessory1 + "SkillLevel2" };
                    // Merge rules are those of ParseEquipmentSkill, applied to
                    // accessory1Data.skills.
                    ParseEquipmentSkill(dict, (int)GAMEDEFINE.EQUIPMENT_PROTECTOR_SKILL_NUM_MAX, paramAccessory1SkillId, paramAccessory1SkillLevel, accessory1Data.skills);
                }

                // 装備整合セット
                entity.accessory1 = accessory1Data;
            }

            // 装備「アクセサリ2」
            {
                // Same as accessory1, with keys prefixed accessory2.
                string paramEquipmentAccessory2 = "accessory2";
                EquipmentInstance accessory2Data = new EquipmentInstance();
                // Uses the same ACCESSORY none id fallback as accessory1.
                accessory2Data.InitDefaultData(dbUtil.GetString(dict, paramEquipmentAccessory2, Earth.Equip.GetNoneId(eEQUIPMENT_PART.ACCESSORY)), false);

                // あり なら追加情報をセット
                if (!accessory2Data.isEmpty)
                {
                    // ビルドアップ
                    int buildup = dbUtil.GetInt(dict, paramEquipmentAccessory2 + "Buildup", -1);
                    if (buildup >= 0 && buildup > accessory2Data.level)
                    {
                        accessory2Data.level = buildup;
                    }

                    // スキルはパラメータで取得し検査後、付与するだけ
                    string[] paramAccessory2SkillId = new string[] { paramEquipmentAccessory2 + "SkillId", paramEquipmentAccessory2 + "SkillId2" };
                    string[] paramAccessory2SkillLevel = new string[] { paramEquipmentAccessory2 + "SkillLevel", paramEquipmentAccessory2 + "SkillLevel2" };
                    // Merge rules are those of ParseEquipmentSkill, applied to
                    // accessory2Data.skills.
                    ParseEquipmentSkill(dict, (int)GAMEDEFINE.EQUIPMENT_PROTECTOR_SKILL_NUM_MAX, paramAccessory2SkillId, paramAccessory2SkillLevel, accessory2Data.skills);
                }

                // 装備整合セット
                entity.accessory2 = accessory2Data;
            }


            // The same party detection runs in SetEntityFromRaw; keep both copies in step.
            if (entity.id != null)
            {
                // Stays null unless the partyName group succeeds; isMember guards its use below.
                string partyName = null;
                bool isMember = false;
                // Unanchored, so the pattern may match anywhere inside the id, and memberIdx takes
                // one digit only.
                string pattern = @"(?<partyName>P\d{6})_(?<memberIdx>\d)";
                // Example: "P000123_2" gives partyName P000123 and memberIdx 2; "xP000123_12" also
                // matches, with memberIdx 1.
                Match match = Regex.Match(entity.id, pattern);

                // Regex.Match never returns null; a failed match still has unsuccessful groups,
                // which is what clears isMember here.
                if (match != null)
                {
                    // Set first, then cleared if either named group failed, so membership needs
                    // both groups.
                    isMember = true;

                    var paramGroup = match.Groups["partyName"];
                    if (paramGroup != null && paramGroup.Success)
                    {
                        // Only the party prefix is kept; memberIdx is checked for success, but its
                        // value is never stored.
                        partyName = paramGroup.Value;
                    }
                    else
                    {
                        isMember = false;
                    }
                    // The same variable is reused to check the second group.
                    paramGroup = match.Groups["memberIdx"];
                    if (paramGroup == null || !paramGroup.Success)
                    {
                        isMember = false;
                    }
                }
                // Checking Contains keeps each party name listed once, however many members carry
                // it.
                if (isMember && !listPartyName.Contains(partyName))
                {
                    // Appended in load order, so the list order follows the order in which
                    // entities are loaded.
                    listPartyName.Add(partyName);
                }
            }

            // Registers the entity under its scene value as a string, e.g. scene 2 files under
            // "2".
            base.AddIDList( entity, entity.scene.ToString() );
		}
	}


    /// <summary>
    /// Binary counterpart of SetEntity; raw fields are used as-is, with none ids only when an
    /// equipment string is null.
    /// </summary>
    protected override void SetEntityFromRaw(entityAvatarDefault entity, avatar_default_mast_raw raw)
    {
        // Raw fields are cast directly; the defaults that SetEntity applies to missing JSON keys
        // do not exist on this path.
        entity.id = raw.id;
        entity.job = (int)raw.job;
        entity.level = (int)raw.level;
        // The scene is cast to byte here because the entity field and the AddIDList key both use
        // it.
        entity.scene = (byte)raw.scene;
        entity.name = raw.name;
        entity.sex = (int)raw.sex;
        entity.hair = (int)raw.hair;
        entity.hairColorType = (int)raw.hairColorType;
        entity.face = (int)raw.face;
        entity.skinColorType = (int)raw.skinColorType;
        entity.decalColorType = (int)raw.decalColorType;

        {
            // 装備「武器」
            {
                EquipmentInstance weaponData = new EquipmentInstance();
                // Only a null string falls back to the none id; an empty string is passed to
                // InitDefaultData as it is.
                weaponData.InitDefaultData(raw.weapon != null ? raw.weapon : Earth.Equip.GetNoneId(eEQUIPMENT_PART.WEAPON), true);

                // あり なら追加情報をセット
                if (!weaponData.isEmpty)
                {
                    // ビルドアップ
                    int buildup = (int)raw.weaponBuildup;
                    // A negative raw buildup is ignored, as is one that does not exceed the item's
                    // default level.
                    if (buildup >= 0 && buildup > weaponData.level)
                    {
                        weaponData.level = buildup;
                    }

                    // 基礎パラメータ、属性ソードは計算処理が必要なため、dbEquipmentWeaponに依存させず外部の計算用データベースにて処理

                    // スキルはパラメータで取得し検査後、付与するだけ
                    string[] paramEquipmentWeaponSkillId = new string[]
                    {
                            raw.weaponSkillId1,
                            raw.weaponSkillId2,
                            raw.weaponSkillId3,
                            raw.weaponSkillId4,
                            raw.weaponSkillId5,
                            raw.weaponSkillId6,
                    };

                    // Weapon ids and levels both come from raw; a null id with a positive level on
                    // an existing skill changes only the level.
                    int[] paramEquipmentWeaponSkillLevel = new int[]
                    {
                            (int)raw.weaponSkillLevel1,
                            (int)raw.weaponSkillLevel2,
                            (int)raw.weaponSkillLevel3,
                            (int)raw.weaponSkillLevel4,
                            (int)raw.weaponSkillLevel5,
                            (int)raw.weaponSkillLevel6,
                    };

                    // スキル内容変更
                    ParseEquipmentSkillFromRaw(GAMEDEFINE.EQUIPMENT_SKILL_NUM_MAX, paramEquipmentWeaponSkillId, paramEquipmentWeaponSkillLevel, weaponData.skills);
                }

                // 装備整合セット
                entity.weapon = weaponData;
            }

            // 装備「盾・特殊武器」
            {
                EquipmentInstance shieldData = new EquipmentInstance();
                // Same null-only fallback as the weapon, using the SHIELD none id.
                shieldData.InitDefaultData(raw.shield != null ? raw.shield : Earth.Equip.GetNoneId(eEQUIPMENT_PART.SHIELD), false);

                // あり なら追加情報をセット
                if (!shieldData.isEmpty)
                {
                    // ビルドアップ
                    int buildup = (int)raw.shieldBuildup;
                    // Same buildup rule as the weapon above.
                    if (buildup >= 0 && buildup > shieldData.level)
                    {
                        shieldData.level = buildup;
                    }

                    // スキルはパラメータで取得し検査後、付与するだけ
                    string[] paramEquipmentShieldSkillId = {
                        null,
                        null
                    };

                    // The second level is -1 so slot 2 keeps its existing level, or is skipped if
                    // it had no skill.
                    int[] paramEquipmentShieldSkillLevel = {
                            (int)raw.shieldSkillLevel,
                            -1
                    };

                    // With both ids null, slot 1 changes only if the item already has a skill
                    // there. Example: default skill level 2 and shieldSkillLevel 4 give level 4
                    // with isCustom true; a raw level of 0 keeps 2 with isCustom false.
                    ParseEquipmentSkillFromRaw(GAMEDEFINE.EQUIPMENT_PROTECTOR_SKILL_NUM_MAX, paramEquipmentShieldSkillId, paramEquipmentShieldSkillLevel, shieldData.skills);
                }

                // 装備整合セット
                entity.shield = shieldData;
            }

            // 装備「頭」
            {
                EquipmentInstance headData = new EquipmentInstance();
                // Same null-only fallback, using the HEAD none id.
                headData.InitDefaultData(raw.head != null ? raw.head : Earth.Equip.GetNoneId(eEQUIPMENT_PART.HEAD), false);

                // あり なら追加情報をセット
                if (!headData.isEmpty)
                {
                    // ビルドアップ
                    int buildup = (int)raw.headBuildup;
                    // Same buildup rule as the weapon above.
                    if (buildup >= 0 && buildup > headData.level)
                    {
                        headData.level = buildup;
                    }

                    // スキルはパラメータで取得し検査後、付与するだけ
                    string[] paramEquipmentHeadSkillId = {
                        null,
                        null
                    };

                    // Only the first skill level comes from raw; ids stay null, as in the shield
                    // block.
                    int[] paramEquipmentHeadSkillLevel = {
                            (int)raw.headSkillLevel,
                            -1
                    };

                    // Follows the same merge trace as the shield example.
                    ParseEquipmentSkillFromRaw(GAMEDEFINE.EQUIPMENT_PROTECTOR_SKILL_NUM_MAX, paramEquipmentHeadSkillId, paramEquipmentHeadSkillLevel, headData.skills);
                }

                // 装備整合セット
                entity.head = headData;
            }

            // 装備「上半身」
            {
                EquipmentInstance upperData = new EquipmentInstance();
                // Same null-only fallback, using the UPPER none id.
                upperData.InitDefaultData(raw.upper != null ? raw.upper : Earth.Equip.GetNoneId(eEQUIPMENT_PART.UPPER), false);

                // あり なら追加情報をセット
                if (!upperData.isEmpty)
                {
                    // ビルドアップ
                    int buildup = (int)raw.upperBuildup;
                    // Same buildup rule as the weapon above.
                    if (buildup >= 0 && buildup > upperData.level)
                    {
                        upperData.level = buildup;
                    }

                    // スキルはパラメータで取得し検査後、付与するだけ
                    string[] paramEquipmentUpperSkillId = {
                        null,
                        null
                    };

                    int[] paramEquipmentUpperSkillLevel = {
                            (int)raw.upperSkillLevel,
                            -1
                    };

                    // Follows the same merge trace as the shield example.
                    ParseEquipmentSkillFromRaw(GAMEDEFINE.EQUIPMENT_PROTECTOR_SKILL_NUM_MAX, paramEquipmentUpperSkillId, paramEquipmentUpperSkillLevel, upperData.skills);
                }

                // 装備整合セット
                entity.upper = upperData;
            }

            // 装備「下半身」
            {
                EquipmentInstance lowerData = new EquipmentInstance();
                // Same null-only fallback, using the LOWER none id.
                lowerData.InitDefaultData(raw.lower != null ? raw.lower : Earth.Equip.GetNoneId(eEQUIPMENT_PART.LOWER), false);

                // あり なら追加情報をセット
                if (!lowerData.isEmpty)
                {
                    // ビルドアップ
                    int buildup = (int)raw.lowerBuildup;
                    // Same buildup rule as the weapon above.
                    if (buildup >= 0 && buildup > lowerData.level)
                    {
                        lowerData.level = buildup;
                    }

                    // スキルはパラメータで取得し検査後、付与するだけ
                    string[] paramEquipmentLowerSkillId = {
                        null,
                        null
                    };

                    int[] paramEquipmentLowerSkillLevel = {
                            (int)raw.lowerSkillLevel,
                            -1
                    };

                    // Follows the same merge trace as the shield example.
                    ParseEquipmentSkillFromRaw(GAMEDEFINE.EQUIPMENT_PROTECTOR_SKILL_NUM_MAX, paramEquipmentLowerSkillId, paramEquipmentLowerSkillLevel, lowerData.skills);
                }

                // 装備整合セット
                entity.lower = lowerData;
            }

            // 装備「アクセサリ1」
            {
                EquipmentInstance accessory1Data = new EquipmentInstance();
                // Both accessory slots fall back to the shared ACCESSORY none id.
                accessory1Data.InitDefaultData(raw.accessory1 != null ? raw.accessory1 : Earth.Equip.GetNoneId(eEQUIPMENT_PART.ACCESSORY), false);

                // あり なら追加情報をセット
                if (!accessory1Data.isEmpty)
                {
                    // ビルドアップ
                    int buildup = (int)raw.accessory1Buildup;
                    // Same buildup rule as the weapon above.
                    if (buildup >= 0 && buildup > accessory1Data.level)
                    {
                        accessory1Data.level = buildup;
                    }

                    // スキルはパラメータで取得し検査後、付与するだけ
                    string[] paramAccessory1SkillId = {
                        null,
                        null
                    };

                    int[] paramAccessory1SkillLevel = {
                            (int)raw.accessory1SkillLevel,
                            -1
                    };

                    // Follows the same merge trace as the shield example.
                    ParseEquipmentSkillFromRaw(GAMEDEFINE.EQUIPMENT_PROTECTOR_SKILL_NUM_MAX, paramAccessory1SkillId, paramAccessory1SkillLevel, accessory1Data.skills);
                }

                // 装備整合セット
                entity.accessory1 = accessory1Data;
            }

            // 装備「アクセサリ2」
            {
                EquipmentInstance accessory2Data = new EquipmentInstance();
                // Same ACCESSORY none id fallback as accessory1.
                accessory2Data.InitDefaultData(raw.accessory2 != null ? raw.accessory2 : Earth.Equip.GetNoneId(eEQUIPMENT_PART.ACCESSORY), false);

                // あり なら追加情報をセット
                if (!accessory2Data.isEmpty)
                {
                    // ビルドアップ
                    int buildup = (int)raw.accessory2Buildup;
                    // Same buildup rule as the weapon above.
                    if (buildup >= 0 && buildup > accessory2Data.level)
                    {
                        accessory2Data.level = buildup;
                    }

                    // スキルはパラメータで取得し検査後、付与するだけ
                    string[] paramAccessory2SkillId = {
                        null,
                        null
                    };

                    int[] paramAccessory2SkillLevel = {
                            (int)raw.accessory2SkillLevel,
                            -1
                    };

                    // Follows the same merge trace as the shield example.
                    ParseEquipmentSkillFromRaw(GAMEDEFINE.EQUIPMENT_PROTECTOR_SKILL_NUM_MAX, paramAccessory2SkillId, paramAccessory2SkillLevel, accessory2Data.skills);
                }

                // 装備整合セット
                entity.accessory2 = accessory2Data;
            }

            // Same party detection as SetEntity, so the two loaders record the same party ids for
            // the same entity ids.
            if(entity.id != null)
            {
                string partyName = null;
                bool isMember = false;
                string pattern = @"(?<partyName>P\d{6})_(?<memberIdx>\d)";
                // Same pattern and matching as in SetEntity.
                Match match = Regex.Match(entity.id, pattern);

                if (match != null)
                {
                    isMember = true;

                    var paramGroup = match.Groups["partyName"];
                    if (paramGroup != null && paramGroup.Success)
                    {
                        partyName = paramGroup.Value;
                    }
                    else
                    {
                        isMember = false;
                    }
                    paramGroup = match.Groups["memberIdx"];
                    if (paramGroup == null || !paramGroup.Success)
                    {
                        isMember = false;
                    }
                }
                // Contains keeps each party id in the list only once, as in the JSON path.
                if (isMember && !listPartyName.Contains(partyName))
                {
                    listPartyName.Add(partyName);
                }
            }

            // Files the entity under its scene value as a string, as SetEntity does.
            base.AddIDList(entity, entity.scene.ToString());
        }
    }



    /// <summary>
    /// スキル内容を変更
    /// </summary>
    /// <param name="dict">用いる情報群</param>
    /// <param name="skillMaxCount">スキル数上限</param>
    /// <param name="skillIdParamArr">読み取る対象「スキルID」のアドレス群</param>
    /// <param name="skillLvParamArr">読み取る対象「スキルLv」のアドレス群</param>
    /// <param name="targetSkillArr">適応対象のスキル群</param>
    private void ParseEquipmentSkill(Dictionary<string, object> dict, int skillMaxCount, string[] skillIdParamArr, string[] skillLvParamArr, SkillInstance[] targetSkillArr)
    {
        // Walks index-aligned key arrays and skill slots; all three arrays need at least
        // skillMaxCount entries.
        for (int i = 0; i < skillMaxCount; ++i)
        {
            // 指示スキルが見つからない
            string instSkillId = dbUtil.GetString(dict, skillIdParamArr[i], null);
            // A missing key gives -1, which the level step treats like any value at or below zero.
            int instSkillLv = dbUtil.GetInt(dict, skillLvParamArr[i], -1);

            // 改変対象がいるか
            bool isDiff = false;

            // そもそも指示無しで既に付与なしなら、
            if ((targetSkillArr[i] == null) && string.IsNullOrEmpty(instSkillId))
            {
                // Nothing to set and nothing to keep, so this skill slot stays null.
                continue;
            }

            // スキルIDの補間
            if (string.IsNullOrEmpty(instSkillId))
            {
                // Reached only with an existing skill, because the case with no skill and no id
                // ended at the continue above.
                instSkillId = targetSkillArr[i].id;
            }
            else
            {
                // A supplied id counts as a change even when it equals the current id.
                isDiff = true;
            }

            // スキルLvの補間
            if (instSkillLv <= 0)
            {
                if (targetSkillArr[i] != null)
                {
                    // A level of zero or below inherits the existing level, or 1 for a newly
                    // created skill.
                    instSkillLv = targetSkillArr[i].level;
                }
                else
                {
                    // Example: a new id with the level key absent or 0 creates the skill at level
                    // 1.
                    instSkillLv = 1;
                }
            }
            else
            {
                // A positive level marks the skill custom even when the id was inherited.
                isDiff = true;
            }

            // 変更の内容を反映
            SkillInstance newSkill = null;
            if (targetSkillArr[i] != null)
            {
                // Existing skills are changed in place, so anything else holding this
                // SkillInstance sees the new values.
                newSkill = targetSkillArr[i];
                // id and level are both overwritten, even when they equal the current values.
                newSkill.id = instSkillId;
                newSkill.level = instSkillLv;
                // isCustom records whether the data set an id or a level; e.g. a level of 3 on an
                // unchanged id still marks it custom.
                newSkill.isCustom = isDiff;
            }
            else
            {
                // A new object is made only for an empty slot. isDiff is always true here, because
                // an id had to be supplied to get past the continue.
                newSkill = new SkillInstance(instSkillId, instSkillLv, isDiff);
            }

            // Needed only in the new-object case; an existing skill was already changed in place.
            targetSkillArr[i] = newSkill;
        }
    }

    /// <summary>
    /// スキル内容を変更
    /// </summary>
    /// <param name="skillMaxCount">スキル数上限</param>
    /// <param name="skillIdParamArr">適応「スキルID」</param>
    /// <param name="skillLvArr">適応「スキルLv」</param>
    /// <param name="targetSkillArr">適応対象のスキル群</param>
    private void ParseEquipmentSkillFromRaw(int skillMaxCount, string[] skillIdParamArr, int[] skillLvArr, SkillInstance[] targetSkillArr)
    {
        // Same merge rules as ParseEquipmentSkill, with ids and levels passed in as arrays instead
        // of read from JSON.
        for (int i = 0; i < skillMaxCount; ++i)
        {
            // 指示スキルが見つからない
            string instSkillId = skillIdParamArr[i];
            // Levels come in as ints, so the -1 entries in the protector arrays act like a missing
            // JSON level key.
            int instSkillLv = skillLvArr[i];

            // 改変対象がいるか
            bool isDiff = false;

            // そもそも指示無しで既に付与なしなら、
            if ((targetSkillArr[i] == null) && string.IsNullOrEmpty(instSkillId))
            {
                // An empty slot with no id stays null; this is how the null protector ids leave
                // empty second slots alone.
                continue;
            }

            // スキルIDの補間
            if (string.IsNullOrEmpty(instSkillId))
            {
                // Only an existing skill reaches this line, so targetSkillArr[i] is not null here.
                instSkillId = targetSkillArr[i].id;
            }
            else
            {
                isDiff = true;
            }

            // スキルLvの補間
            if (instSkillLv <= 0)
            {
                if (targetSkillArr[i] != null)
                {
                    // A level at or below zero inherits the existing level, which is the -1 case
                    // for protector slot 2.
                    instSkillLv = targetSkillArr[i].level;
                }
                else
                {
                    // Example: a raw weapon id with level 0 on an empty slot creates that skill at
                    // level 1.
                    instSkillLv = 1;
                }
            }
            else
            {
                // A positive raw level marks the skill custom even when the id was inherited.
                isDiff = true;
            }

            // 変更の内容を反映
            SkillInstance newSkill = null;
            if (targetSkillArr[i] != null)
            {
                // Edited in place, so other code holding this SkillInstance sees the new id, level
                // and isCustom.
                newSkill = targetSkillArr[i];
                newSkill.id = instSkillId;
                newSkill.level = instSkillLv;
                newSkill.isCustom = isDiff;
            }
            else
            {
                // isDiff is always true here, because only a supplied id can reach this branch.
                newSkill = new SkillInstance(instSkillId, instSkillLv, isDiff);
            }

            // Only needed for the new-object case; existing skills were already updated in place.
            targetSkillArr[i] = newSkill;
        }
    }
}
