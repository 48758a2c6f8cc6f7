/*
 * Keeps the party and friend members as one list of entityMember records, and provides lookup,
 * HP/MP/experience updates and equipment rebuilding for them. RequestSync runs CoroutineUpdate,
 * which appends members built from a list of server dictionaries, or three local members when no
 * list is given, then five NPC friends, and only then marks the table valid. Lock/Unlock and
 * IsValid share the valid flag and the current lock id, but the getters and setters do not check
 * them. Party lookups return the first cached match, so the order in which members are appended
 * decides which one is found.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class dbMember : SingletonMonoBehaviour<dbMember> {
    private	const int version = 1;

    /// <summary>
    /// False until CoroutineUpdate finishes; while false, IsLock reports locked and IsValid reports
    /// false.
    /// </summary>
    private	bool			m_bValid;
    /// <summary>
    /// Id of the current holder of the lock; 0 means unlocked.
    /// </summary>
    private	uint			m_lockId;
    /// <summary>
    /// Counter that supplies lock ids; each successful Lock increments it, so every grant gets a
    /// new id.
    /// </summary>
    private	uint			m_lockCnt;
	/// <summary>
	/// Handle of the running sync coroutine, or null when none is running; RequestSync uses it to
	/// avoid starting a second sync.
	/// </summary>
	private Coroutine		m_coUpdate;

	/// <summary>
	/// Every member known to the client: own party members, local debug members, NPC friends and
	/// ones added by Add. Lookups scan it in insertion order and return the first match.
	/// </summary>
	private List<entityMember>	m_cache;
	/// <summary>
	/// Nine entries, indexed directly by the eCLASS value in IsClass and LearnClass, and held once
	/// for the whole table rather than per member.
	/// </summary>
	private bool[]				learnClass;	// クラスを習得したかどうかのフラグ

	/// <summary>
	/// Resets the lock state and empties the cache; the table counts as locked and invalid until a
	/// sync completes.
	/// </summary>
	protected override void Awake() {
		base.Awake();

		m_bValid	= false;
		m_lockId	= 0;
		m_lockCnt	= 0;
        m_coUpdate  = null;

		m_cache		= new List<entityMember>();

        int arraySize = 9;
        learnClass = new bool[arraySize];	// 全てのクラスを未習得状態で初期化
        for (int i = 0; i < arraySize; i++)
        {
			learnClass[i] = false;
		}
    }

	/// <summary>
	/// テーブルをロックしてるかどうか
	/// </summary>
	/// <returns>
	/// true : ロックしてる<br/>
	/// false : ロックしてない
	/// </returns>
	/// <remarks>
	/// ロック中だと使えないようにする
	/// </remarks>
	private	bool	IsLock() {
		// Data that has not finished loading is treated the same as data held by a lock.
		if (m_bValid == false) {
			return	true;
		}
		if (m_lockId != 0) {
			return	true;
		}
		return	false;
	}

	/// <summary>
	/// ロックする
	/// </summary>
	/// <returns>
	/// true : ロックした<br/>
	/// false : ロックできなかった
	/// </returns>
	public	bool	Lock(ref uint lockId) {
		// Fails while the data is invalid or already locked. For example, the first Lock hands out
		// id 1, later calls fail until Unlock(1), and the next Lock hands out id 2.
		if (IsLock() != false) {
			return	false;
		}

		m_lockCnt++;
		m_lockId = m_lockCnt;
		lockId = m_lockId;

		return	true;
	}

	/// <summary>
	/// アンロックする
	/// </summary>
	public	void	Unlock(uint lockId) {

		// A stale or wrong id is silently ignored, so only the current holder can release the
		// lock.
		if (m_lockId != lockId) {
			return;
		}
		m_lockId = 0;
	}

	/// <summary>
	/// メンバー情報が有効かどうか
	/// </summary>
	public	bool	IsValid() {
		// Valid means loaded and not locked at this moment.
		if ((m_bValid != false) && (m_lockId == 0)) {
			return true;
		}

		return false;
	}

    /**
    クラスを習得しているかどうかチェックする
    @param classId クラスID
    @return true 習得済み, false 未習得
    */
    public bool IsClass(eCLASS classId)
    {
        // The enum value is used directly as the array index, so it has to be within the nine
        // entries set up in Awake.
        return learnClass[(int)classId];
    }

	/// <summary>
	/// クラスを習得する
    /// </summary>
	public void LearnClass(eCLASS classId) {
		// クラスを既習得状態にする
        if (learnClass[(int)classId] == false)
        {
            // The flag is set only on the first call, so the reference-book discovery below runs
            // once per class.
            learnClass[(int)classId] = true;
            
            // 必殺技を開放する
            entityUser uUser = dbUser.instance.GetUser();
            // GetTSkills is asked for the skills at class experience 0. The trigger and passive
            // skill of each entry are registered in the user's reference book as discovered.
            Dictionary<int,entityClassSkillMast> rbSkill = dbClassSkillMast.instance.GetTSkills(classId,0);
            foreach(entityClassSkillMast skill in rbSkill.Values){
                uUser.AddReferenceBookSkillOrbA( dbTriggerSkill.instance.Get(skill.tSkill), ReferenceBook.eSTATE.DISCOVERY );
                uUser.AddReferenceBookSkillOrbP( dbPassiveSkill.instance.Get(skill.pSkill), ReferenceBook.eSTATE.DISCOVERY );
            }
        }
	}

	/// <summary>
	/// 個数
	/// </summary>
	public	int	Count() {
		return	m_cache.Count;
	}
    /// <summary>
    /// Returns the live list itself, so changes made by callers affect every lookup in this class.
    /// </summary>
    public List<entityMember> cacheList {
        get {
            return m_cache;
        }
    }

    /// <summary>
    /// インデックスから取得
    /// </summary>
    public	entityMember	Get(int index) {
		// An out-of-range index returns null instead of throwing.
		if ((m_cache != null) && (index >= 0) && (index < Count())) {
			return	m_cache[index];
		}
		return	null;
	}

    /// <summary>
    /// 指定したユーザーのパーティナンバーのメンバー数を数える
    /// </summary>
    /// <param name="userid">ユーザーＩＤ</param>
    /// <param name="partynum">パーティ番号</param>
    /// <returns>
    /// 人数
    /// </returns>
    int iCountUser(string userid, int partynum) {
        int uCount = 0;

        // Counts entries where both the user id and the party number match.
        foreach (entityMember uMember in m_cache) {
            if (uMember.userid == userid && uMember.partynum == partynum) {
                uCount++;
            }
        }

        return uCount;
    }
    int iCountUser(int partynum) {
        // Same count for the logged-in user, whose code comes from dbUser.
        return iCountUser(dbUser.instance.GetUserCode(), partynum);
    }

    /// <summary>
    /// 指定したユーザーの指定したゲストが存在するかを調べる
    /// </summary>
    /// <param name="userid">ユーザーＩＤ</param>
    /// <param name="partynum">パーティ番号</param>
    /// <param name="partyorder">パーティ内の順番</param>    
    /// <returns>
    /// null : メンバーがいない<br/>
    /// その他 : entityMember
    /// </returns>
    entityMember iGetUser(string userid, int partynum, int partyorder) {

        // Returns the first member matching user, party and order, or null.
        foreach (entityMember uMember in m_cache) {
            if (uMember.userid == userid && uMember.partynum == partynum && uMember.partyorder == partyorder) {
                return uMember;
            }
        }

        return null;
    }
    entityMember iGetUser(int partynum, int partyorder) {

        return iGetUser(dbUser.instance.GetUserCode(), partynum, partyorder);
    }
	public	int	CountUser(int partynum) {
		return	iCountUser(partynum);
	}
	/// <summary>
	/// メンバーを取得
	/// </summary>
	public	entityMember	GetUser(int partynum, int partyorder) {
        return iGetUser(partynum, partyorder);
	}

    /// <summary>
    /// 指定したパーティ番号とパーティ内の順番のメンバーを取得する
    /// </summary>
    /// <param name="partynum">1:パーティ</param>
    /// <param name="partyorder">パーティ内の順番</param>
    /// <returns>
    /// null : メンバーがいない<br/>
    /// その他 : entityMember
    /// </returns>
    entityMember iGetMember(int partynum, int partyorder) {
        // Unlike iGetUser, this ignores the user id, so the first cached member at that party slot
        // wins, whoever owns it.
        foreach (entityMember uMember in m_cache) {
            if (uMember.partynum == partynum && uMember.partyorder == partyorder) {
                return uMember;
            }
        }
        return null;
    }

	/// <summary>
    /// パーティあるいはバトルの指定した滞在位置にいるメンバーを取得
	/// </summary>
	public	entityMember	GetMember(int partynum, int partyorder) {
        return iGetMember(partynum, partyorder);
	}

    /// <summary>
    /// キャラクターIDでメンバー情報を取得
    /// </summary>
    public entityMember GetMember(long characterId) {
        // Returns the first member with this character id. Several generated members can share id
        // 0, so the earliest one is returned.
        foreach (entityMember info in m_cache) {
            if (info.characterId == characterId) {
                return info;
            }
        }
        return null;
    }

    /// <summary>
    /// キャラクターIDとユーザーコードでメンバー情報を取得
    /// </summary>
    public entityMember GetMember(string userCode, long characterId)
    {
        foreach (entityMember info in m_cache)
        {
            // Both the user code and the character id have to match.
            if (info.characterId == characterId && info.userid == userCode)
            {
                return info;
            }
        }
        return null;
    }

    /// <summary>
    /// メンバー情報をクリア
    /// </summary>
    public void Clear() {
        // Empties only the member list; the valid flag, the lock and the learned-class flags keep
        // their values.
        m_cache.Clear();
    }

    /// <summary>
    /// メンバー情報を生成するメソッドです。
    /// </summary>
    /// <remarks>
    /// クライアント上でメンバー情報を生成する場合はこのメソッドを使用して生成します。
    /// </remarks>
    /// <returns>作成したメンバー情報。</returns>
    private entityMember GenerateMember(string userId, long characterId, string name, int partyNum, int partyOrder,  int[] classPoints, eCLASS classId, AvatarBase.DESC avatarDesc) {
		// Builds a member with zero HP/MP and no friend request. It then fills the class points,
		// the level for the member's own class, and full HP/MP.
		entityMember member = new entityMember();
        member.userid		= userId;
        member.characterId	= characterId;
		member.name			= name;
        member.partynum     = partyNum;
        member.partyorder   = partyOrder;
        member.hp			= 0;
		member.mp			= 0;
        member.friendReq	= false;          // フレンドリクエスト状態
        // Zeroes the first nine class-point slots of the array the new entity already holds.
        for (int num = 9, iClass = 0; iClass < num; iClass++) {
            member.classpoint[iClass] = 0;
        }
        int classValueMax = 9;
        // A null or wrongly sized array is replaced by nine zeros. For example, a 5-element input
        // is discarded and every class starts at 0 points. Only an exact 9-element array is
        // copied.
        if (classPoints == null) {
            member.classpoint = new int[classValueMax];
        } else if (classPoints.Length != classValueMax) {
            member.classpoint = new int[classValueMax];
        } else {
            for (int i = 0; i < classValueMax; i++) {
                member.classpoint[i] = classPoints[i];
            }
        }
        member.classid      = classId;
        member.avatarDesc   = avatarDesc;

		// 外で設定され、分からないもの(基本的にサーバい依存してるデータ)をデフォルトで設定
		member.mLevel = dbLevel.instance.GetLevel(member.classid, member.classpoint[(int)member.classid]);
        // The HP bonus is cleared and mLevel is set before hp and mp are read from
        // GetHpMax/GetMpMax, so the member starts at full HP and MP.
        member.addMaxHp = 0;
        member.hp = member.GetHpMax();
        member.mp = member.GetMpMax();
		return	member;
	}

    /// <summary>
    /// チュート用にデフォルトで使われるアバターのデータからメンバー情報を生成するメソッドです。
    /// </summary>
    /// <param name="ead">デフォルトアバターのデータ</param>
    /// <param name="partyNum">パーティ番号</param>
    /// <param name="partyOrder">パーティ番号内の順番</param>
    public void CreateFakeMember(entityAvatarDefault ead, int partyNum, int partyOrder) {
        // 状態保存用のデータは持たないので、ダミーを作る
        entityAvatarDefault dup = ead.Duplicate();
        // The weapon of the duplicate is reset to the "none" equipment id, and the passed-in
        // default avatar is left unchanged.
        dup.weapon.InitDefaultData(Earth.Equip.GetNoneId(eEQUIPMENT_PART.WEAPON), true);
        // The tutorial member belongs to the current user, has character id 0, is a Knight and has
        // no class points.
        entityMember memberInfo = GenerateMember(dbUser.instance.GetUserCode(), 0, dup.name, partyNum, partyOrder,  null, eCLASS.Knight, dup.CreateAvatarDesc());
		m_cache.Add(memberInfo);
	}

    /// <summary>
	/// 情報を取得してメンバーインスタンスに保存しておく
	/// </summary>
    public void RequestSync(IList listCharacterInfoList = null, IList listPartyMembers = null) {
        // A call made while a sync is already running does nothing. m_coUpdate is cleared at the
        // end of CoroutineUpdate.
        if (m_coUpdate == null) {
            m_coUpdate = StartCoroutine(CoroutineUpdate(listCharacterInfoList));
        }
    }

    /// <summary>
    /// ターゲットメンバー情報作成
    /// </summary>
    public IEnumerator CoroutineUpdate(IList listCharacterInfoList) {

        // Waits one frame before reading the received data.
        yield return null;  //@ 通信で取得したデータを解析する前に同期する為の処理

        if (listCharacterInfoList != null) {

            entityUser uUser = dbUser.instance.GetUser();
            //以下はクライアントデータから読み込み
            int classValueMax = 9;
            foreach (IDictionary dicMember in listCharacterInfoList) {

                //送られてくる情報を使ってアバター情報を作る
                int sex = dbUtil.GetInt(dicMember, "sex", 0);
                bool isBoy = sex == 1;
                AvatarBase.DESC avatarDesc = new AvatarBase.DESC(
                    isBoy ? "plb_0000" : "plg_0000",
                    sex,
                    dbUtil.GetInt(dicMember, "skinColorType", 0),
                    dbUtil.GetInt(dicMember, "hairColorType", 0),
                    dbUtil.GetInt(dicMember, "decalColorType", 0),
                    dbUtil.GetInt(dicMember, "hair", 0),
                    dbUtil.GetInt(dicMember, "face", 0),
                    new string[] {
                        dbUtil.GetString(dicMember, "weapon", null),
                        dbUtil.GetString(dicMember, "shield", null),
                        dbUtil.GetString(dicMember, "head", null),
                        dbUtil.GetString(dicMember, "upbody", null),
                        dbUtil.GetString(dicMember, "lowbody", null),
                        dbUtil.GetString(dicMember, "accessory1", null),
                        dbUtil.GetString(dicMember, "accessory2", null)
                    },
                    false);

                // Points for all nine classes start at 0; classes missing from characterClassList
                // keep 0.
                int[] classPoints = new int[classValueMax];
                for (int iClass = 0; iClass < classValueMax; iClass++) {
                    classPoints[iClass] = 0;
                }
                // Each listed class stores its exp at its class id and is marked learned.
                // LearnClass registers the skills at exp 0, and the loop below also registers the
                // skills for the actual exp.
                if (dicMember.Contains("characterClassList")) {
                    IList      listCharacterClass = (IList)dicMember["characterClassList"];
                    foreach (IDictionary characterClass in listCharacterClass) {
                        int classId = dbUtil.GetInt(characterClass, "classId", 0);
                        int exp     = dbUtil.GetInt(characterClass, "exp", 0);
                        classPoints[classId] = exp;
                        LearnClass((eCLASS)classId);

                        Dictionary<int,entityClassSkillMast> rbSkill = dbClassSkillMast.instance.GetTSkills((eCLASS)classId,exp);
                        foreach(entityClassSkillMast skill in rbSkill.Values){
                            uUser.AddReferenceBookSkillOrbA( dbTriggerSkill.instance.Get(skill.tSkill), ReferenceBook.eSTATE.DISCOVERY );
                            uUser.AddReferenceBookSkillOrbP( dbPassiveSkill.instance.Get(skill.pSkill), ReferenceBook.eSTATE.DISCOVERY );
                        }
                    }
                }
                //エンティティに保存
                int partyNum = 1;
                // Orders continue from the cache size. With an empty cache, three entries get
                // orders 1, 2 and 3; if the cache already holds members, the new ones are numbered
                // after them.
                int partyOrder = 1 + m_cache.Count;
                entityMember entity = GenerateMember(dbUser.instance.GetUserCode(),
                                                    dbUtil.GetLong(dicMember, "id", 0),
                                                    dbUtil.GetString(dicMember, "name", null),
                                                    partyNum,
                                                    partyOrder,
                                                    classPoints,
                                                    (eCLASS)dbUtil.GetInt(dicMember, "classId", 0),
                                                    avatarDesc);
                // Server equipment ids map weapon to LEFT_HAND and shield to RIGHT_HAND. The "v"
                // ids below fill the matching dress-up slots the same way.
                entity.SetEquipmentUniqueId(eEQUIPMENT_SLOT.LEFT_HAND, dbUtil.GetLong(dicMember, "weaponId"     , 0));
                entity.SetEquipmentUniqueId(eEQUIPMENT_SLOT.RIGHT_HAND, dbUtil.GetLong(dicMember, "shieldId"    , 0));
                entity.SetEquipmentUniqueId(eEQUIPMENT_SLOT.HEAD, dbUtil.GetLong(dicMember, "headId"            , 0));
                entity.SetEquipmentUniqueId(eEQUIPMENT_SLOT.BODY, dbUtil.GetLong(dicMember, "upbodyId"    , 0));
                entity.SetEquipmentUniqueId(eEQUIPMENT_SLOT.LEGS, dbUtil.GetLong(dicMember, "lowbodyId"         , 0));
                entity.SetEquipmentUniqueId(eEQUIPMENT_SLOT.ACCESSORY1, dbUtil.GetLong(dicMember, "accessoryId1"   , 0));
                entity.SetEquipmentUniqueId(eEQUIPMENT_SLOT.ACCESSORY2, dbUtil.GetLong(dicMember, "accessoryId2"   , 0));                
                entity.SetDressupUniqueId  (eEQUIPMENT_SLOT.LEFT_HAND, dbUtil.GetLong(dicMember, "vWeaponId", 0));
                entity.SetDressupUniqueId  (eEQUIPMENT_SLOT.RIGHT_HAND, dbUtil.GetLong(dicMember, "vShieldId", 0));
                entity.SetDressupUniqueId  (eEQUIPMENT_SLOT.HEAD, dbUtil.GetLong(dicMember, "vHeadId", 0));
                entity.SetDressupUniqueId  (eEQUIPMENT_SLOT.BODY, dbUtil.GetLong(dicMember, "vUpbodyId", 0));
                entity.SetDressupUniqueId  (eEQUIPMENT_SLOT.LEGS, dbUtil.GetLong(dicMember, "vLowbodyId", 0));
                entity.SetDressupUniqueId  (eEQUIPMENT_SLOT.ACCESSORY1, dbUtil.GetLong(dicMember, "vAccessoryId1", 0));
                entity.SetDressupUniqueId  (eEQUIPMENT_SLOT.ACCESSORY2, dbUtil.GetLong(dicMember, "vAccessoryId2", 0));
                // initialCapture is set only while the face image is made, then turned off again.
                entity.avatarDesc.initialCapture = true;
                entity.UpdateFaceImage(); // 画像作成
                entity.avatarDesc.initialCapture = false;

                m_cache.Add(entity);
            }
        }
        else {

            entityMember freind = null;
            //フレンドとして外部から持ってこれる情報をリスト化しています。
            
            //ローカルデータから情報をとって顔画像用のアバター情報を作成する場合には初めからローカルアカウントを入れています。
            freind = GenerateMember(dbUser.instance.GetUserCode(), 0, "アース", 1, 1,  null, 0, AvatarTemplate.debugAvatarModelDescArr[0, 0].Duplicate());
            m_cache.Add(freind);
            freind = GenerateMember(dbUser.instance.GetUserCode(), 1, "サンド", 1, 2,  null, 0, AvatarTemplate.debugAvatarModelDescArr[0, 1].Duplicate());
            m_cache.Add(freind);
            freind = GenerateMember(dbUser.instance.GetUserCode(), 2, "アクア", 1, 3,  null, 0, AvatarTemplate.debugAvatarModelDescArr[0, 2].Duplicate());
            m_cache.Add(freind);
        }

        //@ フレンドデータ作成。ターゲットメンバーの表示が出来る様に全キャラ分入れておく
        for (int num = 5, i = 0; i < num; i++) {
            entityMember freind = null;
            // Five NPC friends are always appended: user ids "other_0" to "other_4", character ids
            // 3 to 7, party 1, orders 4 to 8. Lookups return the first match, so a member loaded
            // earlier with one of those orders is found before the friend.
            freind = GenerateMember("other_" + i, 3 + i, "フレンド", 1, 4 + i, null, 0, AvatarTemplate.debugAvatarModelDescArr[0, 3].Duplicate());
            freind.isNpc = true;
            m_cache.Add(freind);
        }

		// The data becomes usable and a new sync can be requested only after all members have been
		// appended.
		m_bValid	= true;
		m_coUpdate	= null;
	}

    /// <summary>
    /// クライアント上で表示の為にメンバー情報を追加する場合はこのメソッドを使用して追加します。
    /// </summary>
    public int Add() {

        entityMember member = null;
        // The added member has party 0 and order 0, so party-1 lookups do not find it; callers use
        // the returned index with Get.
        member = GenerateMember("other", 0, "フレンド", 0, 0, null, 0, AvatarTemplate.debugAvatarModelDescArr[0, 3].Duplicate());

        m_cache.Add(member);
        return m_cache.Count - 1;
    }
    /// <summary>
    /// 先頭のメンバーが初期装備のままかどうか
    /// </summary>
    public bool IsInitialEquipment() {

        // Only the first cached member is checked; an empty cache gives false.
        entityMember entC = Get(0);
        if (entC == null) {
            return false;
        }
        
        string weapon = null;
        // Sex 1 picks the male initial avatar id, any other value the female one.
        if (entC.avatarDesc.sex == 1) {
            weapon = GAMEDEFINE.INITIAL_AVATAR_DEFAULT_ID_M;
        } else {
            weapon = GAMEDEFINE.INITIAL_AVATAR_DEFAULT_ID_F;
        }
        entityAvatarDefault entA = dbAvatarDefault.instance.Get(weapon);

        // パラメータが同じかどうかチェック
        return entC.IsMatchEquipment(entA);
    }

    /// <summary>
    /// メンバーHPを加算する
    /// </summary>
    /// <param name="partyNum">1:パーティ</param>
    /// <param name="partyOrder">パーティ内の順番</param>
    /// <param name="dHP">増減値</param>
    public void AddMemberHP(int partyNum, int partyOrder, int dHP) {

        entityMember member = GetMember(partyNum, partyOrder);
        if (member == null) return;
        // The change goes through SetMemberHP for clamping. For example, hp 30, max 50 and dHP +40
        // give 70, which becomes 50.
        SetMemberHP(partyNum, partyOrder, member.hp + dHP);
    }

    /// <summary>
    /// メンバーHPを設定する
    /// </summary>
    /// <param name="partyNum">1:パーティ</param>
    /// <param name="partyOrder">パーティ内の順番</param>
    /// <param name="setHP">HP</param>
    public void SetMemberHP(int partyNum, int partyOrder, int setHP) {

        entityMember member = GetMember(partyNum, partyOrder);
        if (member != null) {
            // HP is kept within 0..GetHpMax. The UI is notified only when the stored value
            // actually changes.
            int hp = Mathf.Clamp(setHP, 0, member.GetHpMax());
            if (member.hp != hp) {
                member.hp = hp;
                Earth.UI.ChangeMemberStatus(member);  // 味方側
            }
        }
        else {
            Debug.LogWarning("メンバーが見つかりませんでした。\n処理を中断します。\npartyNum : "+ partyNum +"\npartyOrder : "+ partyOrder +"\ndHP : "+ setHP +"\n");
        }
    }

    /// <summary>
    /// メンバーHPを全快する
    /// </summary>
    /// <param name="partyNum">1:パーティ</param>
    /// <param name="partyOrder">パーティ内の順番</param>
    public void SetMemberHPMax(int partyNum, int partyOrder) {

        entityMember member = GetMember(partyNum, partyOrder);
        if (member != null) {
            if (member.hp != member.GetHpMax()) {
                member.hp = member.GetHpMax();
                Earth.UI.ChangeMemberStatus(member);  // 味方側
            }
        }
    }

    /// <summary>
    /// パーティ全員のメンバーHPを全快する
    /// </summary>
    /// <param name="partyNum">1:パーティ</param>
    public void SetMembersHPMax(int partyNum) {

        // Only orders 1 through 4 are refilled. Missing members are skipped without a warning.
        SetMemberHPMax(partyNum, 1);
        SetMemberHPMax(partyNum, 2);
        SetMemberHPMax(partyNum, 3);
        SetMemberHPMax(partyNum, 4);
    }

    /// <summary>
    /// セット効果の増加値(仮)を全員、リセット(全快する際に)
    /// </summary>
    /// <param name="partyNum">1:パーティ</param>
    public void ResetMembersHPMaxAdd(int partyNum) {
        // Clears the HP bonus of every cached member; the partyNum argument is not used to filter.
        for (int i = 0, num = m_cache.Count; i < num; i++)
        {
            entityMember uMember = m_cache[i];

            uMember.addMaxHp = 0;
        }
    }

    /// <summary>
    /// メンバーMPを加算する
    /// </summary>
    /// <param name="partyNum">1:パーティ</param>
    /// <param name="partyOrder">パーティ内の順番</param>
    /// <param name="dMP">増減値</param>
    public void AddMemberMP(int partyNum, int partyOrder, int dMP) {

        entityMember member = GetMember(partyNum, partyOrder);
        if (member != null) {
            // MP is clamped to mLevel.maxmp. For example, mp 5 with dMP -8 gives -3, which becomes
            // 0.
            int mp = Mathf.Clamp(member.mp + dMP, 0, member.mLevel.maxmp);
            if (member.mp != mp) {
                member.mp = mp;
                Earth.UI.ChangeMemberStatus(member);  // 味方側
            }
        }
    }

    /// <summary>
    /// メンバーMPを全快する
    /// </summary>
    /// <param name="partyNum">1:パーティ</param>
    /// <param name="partyOrder">パーティ内の順番</param>
    public void SetMemberMPMax(int partyNum, int partyOrder) {

        entityMember member = GetMember(partyNum, partyOrder);
        if (member != null) {
            if (member.mp != member.mLevel.maxmp) {
                member.mp = member.mLevel.maxmp;
                Earth.UI.ChangeMemberStatus(member);  // 味方側
            }
        }
    }

    /// <summary>
    /// パーティ全員のメンバーMPを全快する
    /// </summary>
    /// <param name="partyNum">1:パーティ</param>
    public void SetMembersMPMax(int partyNum) {

        SetMemberMPMax(partyNum, 1);
        SetMemberMPMax(partyNum, 2);
        SetMemberMPMax(partyNum, 3);
        SetMemberMPMax(partyNum, 4);
    }

    /// <summary>
    /// メンバーの経験値を取得する
    /// </summary>
    /// <param name="partyNum">1:パーティ</param>
    /// <param name="partyOrder">パーティ内の順番</param>
    /// <returns></returns>
    public int GetMemberEXP(int partyNum, int partyOrder) {

        entityMember member = GetMember(partyNum, partyOrder);
        if (member != null) {
            // Returns the experience of the member's current class only; an unknown slot gives 0.
            return member.classpoint[(int)member.classid];
        }
        return 0;
    }

    //メンバーのアバターがまだ準備できていないかどうかの判定
    public bool IsBusy(int partyNum, int partyOrder) {
        entityMember member = GetMember(partyNum, partyOrder);
        if (member != null) {
            // Avatars are indexed from zero, so order 1 maps to avatar 0. A missing member, a
            // missing avatar or an avatar that is not ready all count as busy.
            AvatarModel avater = AvatarMng.instance.GetAvatar(member.partyorder - 1);
            if (avater != null && avater.IsReady())
                return false;
        }
        return true;
    }

    /// <summary>
    /// メンバーの経験値を加算する
    /// </summary>
    /// <param name="partyNum">1:パーティ</param>
    /// <param name="partyOrder">パーティ内の順番</param>
    /// <param name="dEXP">増減値</param>
    public void AddMemberEXP(int partyNum, int partyOrder, int dEXP) {

        // Experience is added only for a member owned by the logged-in user and allowed by
        // IsAddExp.
        entityMember member = GetMember(partyNum, partyOrder);
        
        //遠隔で他のプレイヤーが倒されている場合には経験値の獲得処理をしない
        if (member != null && member.IsAddExp() == true && member.userid == dbUser.instance.GetUserCode()) {
            member.AddExp(dEXP);
        }
    }

    /// <summary>
    /// メンバーの経験値を加設定する
    /// </summary>
    /// <param name="partyNum">1:パーティ</param>
    /// <param name="partyOrder">パーティ内の順番</param>
    /// <param name="dEXP">経験値</param>
    public void SetMemberEXP(int partyNum, int partyOrder, int dEXP) {

        entityMember member = GetMember(partyNum, partyOrder);
        if (member != null) {
            // Unlike AddMemberEXP, this sets experience without checking who owns the member.
            member.SetExp(dEXP);
        }
    }
    //サーバー側の情報とクライアント側の情報をその場でビルドし直す処理。
    public  IEnumerator BuiltMembarWithServerInfo(int partynum, int partyorder, commMember data, bool andForceLoad = false) {
        // Rebuilds the member at this slot from server data by filling the default-avatar master
        // for the same order, then copying it back into the member. It does nothing if either
        // record is missing.
        entityMember entM = GetMember(partynum, partyorder);
        if (entM != null) {
            //身分証作成
            entM.userid = data.userCode;
            // 必要なマスタを取得
            entityAvatarDefault entA = dbAvatarDefault.instance.Get(partyorder);
            if (entA != null) {
                entA.name = data.name;
                int classPoint = data.exp;
                // The level is derived from the server class id and its exp.
                int mLevel = dbLevel.instance.GetLevel( (eCLASS)data.classId , classPoint ).level;
                entA.level = mLevel;
				
                // 見かけ
                entA.sex = (byte)data.avatarDesc.sex;
                entA.hair = (byte)data.avatarDesc.hair;
                entA.hairColorType = (byte)data.avatarDesc.hairColor;
                entA.face = (byte)data.avatarDesc.face;
                entA.skinColorType = (byte)data.avatarDesc.skinColor;
                // The server eye color is stored in decalColorType.
                entA.decalColorType = (byte)data.avatarDesc.eyeColor;

                // 職業
                entA.job = (byte)data.classId;

                // 装備
                entA.AllRemoveEquipment();
                // 右手
                BuiltEquipAndSkill(entM.userid, data.equipments[(int)eEQUIPMENT_SLOT.LEFT_HAND], entA.weapon, true);
                // 左手
                BuiltEquipAndSkill(entM.userid, data.equipments[(int)eEQUIPMENT_SLOT.RIGHT_HAND], entA.shield, false);
                // 頭
                BuiltEquipAndSkill(entM.userid, data.equipments[(int)eEQUIPMENT_SLOT.HEAD], entA.head , false);
                // 体上
                BuiltEquipAndSkill(entM.userid, data.equipments[(int)eEQUIPMENT_SLOT.BODY], entA.upper, false);
                // 体下
                BuiltEquipAndSkill(entM.userid, data.equipments[(int)eEQUIPMENT_SLOT.LEGS], entA.lower, false);
                // アクセサリー1
                BuiltEquipAndSkill(entM.userid, data.equipments[(int)eEQUIPMENT_SLOT.ACCESSORY1], entA.accessory1, false);
                // アクセサリー2
                BuiltEquipAndSkill(entM.userid, data.equipments[(int)eEQUIPMENT_SLOT.ACCESSORY2], entA.accessory2, false);

                // Waits for AddToUnique to finish before dress-up ids and the avatar are applied
                // to the member. SetDirty then marks the display avatar for refresh.
                yield return CoroutineMng.Start(entA.AddToUnique(entM.userid, false));

                entM.SetDressupIdtoUnique(data.dressup, entA);

                entM.SetFromAvatarDefault(entA, true, andForceLoad);
                dispAvatar.SetDirty();
            }
        }
    }
    //装備とスキルのビルド処理
    void BuiltEquipAndSkill(string userCode, commEquip comm, EquipmentInstance equipIns, bool isWeapon)
    {
        // User codes starting with "SPT_" keep skill slots whose orb id is 0 or negative.
        bool isSaga = userCode.StartsWith("SPT_");
        // An equipment id of 0 empties the slot: no unique info and no skills.
        if (comm.id == 0)
        {
            // なしに設定
            equipIns.infoUnique = null;
            equipIns.skills = null;
            
            return;
        }

        // マスタからデフォルトデータを取る
        equipIns.InitDefaultData(comm.itemId, isWeapon);

        // If the equipment master is not found, the slot keeps its default data with no level or
        // skill setup.
        entityEquipment entity = dbEquipment.instance.Get( Earth.Item.GetItemId(comm.itemId) );

        if (entity == null) return;

        entityExp entityE = dbExp.instance.Get(entity.expType);
        // The level comes from the raw exp through the exp table of the equipment's type.
        equipIns.level = entityE.GetLevel(comm.exp);

        // スキル設定
        if (equipIns.skills != null)
        {
            // Slots past the number of orbs sent are cleared. For example, orb ids [15, 0] for
            // user "abc" build slot 0 and clear slot 1, while for "SPT_x" slot 1 is built too.
            int skillNum = comm.skillOrbId.Count;
            for (int i = 0; i < GAMEDEFINE.EQUIPMENT_SKILL_NUM_MAX; ++i )
            {
                if(skillNum <= i)
                {
                    equipIns.skills[i] = null;
                }
                else if(comm.skillOrbId[i] <= 0 && isSaga == false)
                {
                    equipIns.skills[i] = null;
                }
                else
                {
                    string skillId = null;
                    entityExp skillExp = null;
                    // Weapons take trigger-skill masters and other equipment takes passive-skill
                    // masters. The level comes from that skill's exp table.
                    if (isWeapon == true)
                    {
                        entityTriggerSkill skill = dbTriggerSkill.instance.Get(comm.skillOrbItemId[i]);
                        skillId = skill.id;
                        skillExp = dbExp.instance.Get(skill.expType);
                    }
                    else
                    {
                        entityPassiveSkill skill = dbPassiveSkill.instance.Get(comm.skillOrbItemId[i]);
                        skillId = skill.id;
                        skillExp = dbExp.instance.Get(skill.expType);
                    }

                    equipIns.skills[i] = new SkillInstance(skillId, skillExp.GetLevel(comm.skillOrbExp[i]),true,comm.skillOrbId[i]);

                    //既に取得済みの必殺技として登録されている物ならビルド用の物から削除する
                    infoSkillOrb info = dbUser.instance.GetSkillOrb(userCode, isWeapon, equipIns.skills[i].uniqueId);
                    if(info != null)
                    {
                        dbUser.instance.UpdSkillOrbEquip(userCode, info.uniqueCategory, info.uniqueId, entity.position, 0);
                        dbUser.instance.DelSkillOrb(userCode, info.uniqueCategory, info.uniqueId);
                    }
                }
            }
        }
    }
}
