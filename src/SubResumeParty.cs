/*
 * Holds the state needed to resume an interrupted dungeon run and battle for the current account,
 * and converts it to and from one binary layout. Serialize reserves a 24-byte header and then
 * writes the version, mission position, the resume friend, party and enemy battle state, progress
 * details and dungeon-start data. It then fills the header with the buffer length and a SHA1 taken
 * while the header was still zero, and Deserialize reads the fields back in the same order from
 * offset 24. Save and Load pass this buffer through Smilodon and a per-account "<account>.save"
 * file, while ToBase64 and FromBase64 carry the same bytes as Base64 text. The state lives in one
 * lazily created singleton that a scene-end hook discards.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using Earth.Battle;
using System.Security.Cryptography;
using Earth.Json;

/// <summary>
/// CheckHeader rejects data whose stored version differs from Version, so every field Serialize
/// writes must be read by Deserialize at the same position, and a layout change paired with a
/// raised Version makes older data fail that check.
/// </summary>
public class SubResumeParty
{
    /// <summary>
    /// バージョン
    /// 
    /// [Version]
    /// 6 -> 7: comboStack added.
    /// 7 -> 8: action_order, wait_turn added.
    /// 8 -> 9: moved mission data to 'this', ruined 'header'.
    /// 9 -> 10: rebuild status system.
    /// 10 -> 11: rebuild action order system.
    /// 11 -> 12: wait_turn is always 8.
    /// 12 -> 13: hp and doActionArray is always 4. && enemyHp centerY is removeed.
    /// 13 -> 14: Added doMiracle, mBattleEnemyHP.
    /// 14 -> 15: Added enemy's status.
    /// 15 -> 16: Added aiKeyCount, localTurn.
    /// 16 -> 17: Added others.
    /// 17 -> 18: Delete 'others', Added skillGauge.
    /// 18 -> 19: Battle environment bar came off from the resume target. 
    ///           Delete member's do_special_action (escape). 
    ///           Run priority judgment of enemy each turn when resuming. 
    ///           Add FirstAttackKind to determine attack/defeat.
    /// 19 -> 20: Add skill gauge recast time.
    /// 20 -> 21: Add progress details.
    /// 21 -> 22: Add current wait_turn.
    /// 22 -> 23: Add target. 
    /// </summary>
    public const int Version = 23;
    /// <summary>
    /// Sizes every per-slot array, both party ones (hp, skillGauge, status, doActionArray) and
    /// enemy ones, and Serialize and Deserialize loop exactly this many times per block, so
    /// changing it changes the byte layout.
    /// </summary>
    public const int EnemyMax = 4;
    /// <summary>
    /// Created on first read of instance, set to null by ResetableUtil at scene end and replaced by
    /// Delete(int).
    /// </summary>
    static SubResumeParty _instance;
    /// <summary>
    /// Set true only after a whole Deserialize succeeds in Load or FromBase64; cleared by
    /// EndContinue on a matching timing and by Delete.
    /// </summary>
    private bool isLoaded;
    
    /// <summary>
    /// NonSerialized affects only runtime serializers; Serialize writes this field by hand and
    /// Deserialize always replaces it with a new object.
    /// </summary>
    [System.NonSerialized]
    public SessionUtil.commDungeonStart commDungeonStartData;

    public class ResetableUtil : Resetable
    {
        public override void OnStartScene_Impl() { }
        /// <summary>
        /// Dropping the singleton here means the next read of instance builds a fresh object with
        /// isLoaded false, so loaded resume data does not outlive the scene.
        /// </summary>
        public override void OnEndScene_Impl()
        {
            SubResumeParty._instance = null;
        }
    }

    /// <summary>
    /// Never returns null: a missing instance is created on the spot.
    /// </summary>
    public static SubResumeParty instance
    {
        get
        {
            if(_instance == null)
            {
                _instance = new SubResumeParty();
            }
            return _instance;
        }
    }

    public bool IsLoaded { get { return isLoaded; } }

    /// <summary>
    /// Every file path in this class is built from this index, so which file is read, saved or
    /// checked depends on the account active at the moment of the call.
    /// </summary>
    public int account
    {
        get
        {
            return SingletonMonoBehaviour<SessionMng>.instance.persistentData.m_accountIdx;
        }
    }

    /// <summary>
    /// Serialize does not write this field; it writes DateTime.Now.Ticks instead, so after a load
    /// this holds the local time of the last save as a tick count.
    /// </summary>
    public TimeSpan timeStamp = TimeSpan.Zero;

    public int version;
    /// <summary>
    /// Serialize writes the current value and then increments it, so each Save or ToBase64 raises
    /// it by one; for example with count 5 the data stores 5 and the field becomes 6. Delete resets
    /// it to 0.
    /// </summary>
    public int count;
    public TimeSpan time = TimeSpan.Zero;

    public string missionId;
    public int missionIndex;
    public int countID;
    public int battleIndex;
    public Timing battleTiming;
    public int currentEventIdx;

    public int encounterNo = -1;
    public int encounterStatus;
    
    public Friend friend = new Friend();             //再開するフレンドの情報
    /// <summary>
    /// Not written by Serialize, so a load does not restore it.
    /// </summary>
    public entityUser friendProperty;

    public Dictionary<string, int> item = new Dictionary<string, int>();
    public entityProgress progress = new entityProgress();

    public List<string> cooking = new List<string>();

    /// <summary>
    /// One value per party slot, written and read in slot order 0 to EnemyMax-1.
    /// </summary>
    public int[] hp = new int[EnemyMax];

    /// <summary>
    /// Only the SkillNumMax charged times of each slot are serialized; other members of
    /// CharaUIContinueData are not.
    /// </summary>
    public CharaUIContinueData[] skillGauge = new CharaUIContinueData[EnemyMax];

    /// <summary>
    /// Only recastState and restTime are written and restored.
    /// </summary>
    public ItemUIContinueData itemUIRecast = new ItemUIContinueData();

    /// <summary>
    /// Not serialized; the progress id that Serialize writes is commDungeonStartData.progressId.
    /// </summary>
    public long progressId {get; set;}

    public List<entityProgressDetails> progressDetail = new List<entityProgressDetails>();
    /// <summary>
    /// Copies a party member's look, level, class and gear into the given Friend. Gear and dressup
    /// items are looked up in dbUser by the member's user id and each slot's unique id; the weapon
    /// goes through GetEquipmentWeapon and the others through GetEquipmentProtector with their
    /// part, both accessory slots using the ACCESSORY part. friendReq is not touched here.
    /// </summary>
    public void MemberToSubResumeFriend(Friend friend, entityMember mem)
    {
        friend.userId = mem.userid;
        friend.characterId = mem.characterId;
        friend.name = mem.name;
        friend.level = mem.mLevel.level;
        friend.sex = mem.avatarDesc.sex;
        friend.hair = mem.avatarDesc.hair;
        friend.hairColorType = mem.avatarDesc.hairColor;
        friend.face = mem.avatarDesc.face;
        friend.skinColorType = mem.avatarDesc.skinColor;
        friend.decalColorType = mem.avatarDesc.eyeColor;
        friend.job = (int)mem.classid;

        long WeaponUniqueId = mem.GetEquipmentUniqueId(eEQUIPMENT_SLOT.WEAPON);
        long ShieldUniqueId = mem.GetEquipmentUniqueId(eEQUIPMENT_SLOT.SHIELD);
        long HeadUniqueId = mem.GetEquipmentUniqueId(eEQUIPMENT_SLOT.HEAD);
        long UpperUniqueId = mem.GetEquipmentUniqueId(eEQUIPMENT_SLOT.UPPER);
        long LowerUniqueId = mem.GetEquipmentUniqueId(eEQUIPMENT_SLOT.LOWER);
        long Accessory1UniqueId = mem.GetEquipmentUniqueId(eEQUIPMENT_SLOT.ACCESSORY1);
        long Accessory2UniqueId = mem.GetEquipmentUniqueId(eEQUIPMENT_SLOT.ACCESSORY2);
        infoEquipmentUnique weaponUnique = SingletonMonoBehaviour<dbUser>.instance.GetEquipmentWeapon(mem.userid, WeaponUniqueId);
        infoEquipmentUnique shieldUnique = SingletonMonoBehaviour<dbUser>.instance.GetEquipmentProtector(mem.userid, eEQUIPMENT_PART.SHIELD, ShieldUniqueId);
        infoEquipmentUnique headUnique = SingletonMonoBehaviour<dbUser>.instance.GetEquipmentProtector(mem.userid, eEQUIPMENT_PART.HEAD, HeadUniqueId);
        infoEquipmentUnique upperUnique = SingletonMonoBehaviour<dbUser>.instance.GetEquipmentProtector(mem.userid, eEQUIPMENT_PART.UPPER, UpperUniqueId);
        infoEquipmentUnique lowerUnique = SingletonMonoBehaviour<dbUser>.instance.GetEquipmentProtector(mem.userid, eEQUIPMENT_PART.LOWER, LowerUniqueId);
        infoEquipmentUnique a1Unique = SingletonMonoBehaviour<dbUser>.instance.GetEquipmentProtector(mem.userid, eEQUIPMENT_PART.ACCESSORY, Accessory1UniqueId);
        infoEquipmentUnique a2Unique = SingletonMonoBehaviour<dbUser>.instance.GetEquipmentProtector(mem.userid, eEQUIPMENT_PART.ACCESSORY, Accessory2UniqueId);
        
        // isWeapon is true only for the weapon slot; SaveEquipmentData passes it on to GetSkillOrb
        // for the orb lookup.
        SaveEquipmentData(weaponUnique, true, friend.weapon, mem.userid);
        SaveEquipmentData(shieldUnique, false, friend.shield, mem.userid);
        SaveEquipmentData(headUnique, false, friend.head, mem.userid);
        SaveEquipmentData(upperUnique, false, friend.upper, mem.userid);
        SaveEquipmentData(lowerUnique, false, friend.lower, mem.userid);
        SaveEquipmentData(a1Unique, false, friend.accessory1, mem.userid);
        SaveEquipmentData(a2Unique, false, friend.accessory2, mem.userid);

        long WeaponDressupId = mem.GetDressupUniqueId(eEQUIPMENT_SLOT.WEAPON);
        long ShieldDressupId = mem.GetDressupUniqueId(eEQUIPMENT_SLOT.SHIELD);
        long HeadDressupId = mem.GetDressupUniqueId(eEQUIPMENT_SLOT.HEAD);
        long UpperDressupId = mem.GetDressupUniqueId(eEQUIPMENT_SLOT.UPPER);
        long LowerDressupId = mem.GetDressupUniqueId(eEQUIPMENT_SLOT.LOWER);
        long Accessory1DressupId = mem.GetDressupUniqueId(eEQUIPMENT_SLOT.ACCESSORY1);
        long Accessory2DressupId = mem.GetDressupUniqueId(eEQUIPMENT_SLOT.ACCESSORY2);
        infoEquipmentUnique weaponDress = SingletonMonoBehaviour<dbUser>.instance.GetEquipmentWeapon(mem.userid, WeaponDressupId);
        infoEquipmentUnique shieldDress = SingletonMonoBehaviour<dbUser>.instance.GetEquipmentProtector(mem.userid, eEQUIPMENT_PART.SHIELD, ShieldDressupId);
        infoEquipmentUnique headDress = SingletonMonoBehaviour<dbUser>.instance.GetEquipmentProtector(mem.userid, eEQUIPMENT_PART.HEAD, HeadDressupId);
        infoEquipmentUnique upperDress = SingletonMonoBehaviour<dbUser>.instance.GetEquipmentProtector(mem.userid, eEQUIPMENT_PART.UPPER, UpperDressupId);
        infoEquipmentUnique lowerDress = SingletonMonoBehaviour<dbUser>.instance.GetEquipmentProtector(mem.userid, eEQUIPMENT_PART.LOWER, LowerDressupId);
        infoEquipmentUnique a1Dress = SingletonMonoBehaviour<dbUser>.instance.GetEquipmentProtector(mem.userid, eEQUIPMENT_PART.ACCESSORY, Accessory1DressupId);
        infoEquipmentUnique a2Dress = SingletonMonoBehaviour<dbUser>.instance.GetEquipmentProtector(mem.userid, eEQUIPMENT_PART.ACCESSORY, Accessory2DressupId);

        // When a dressup lookup returns null the slot is not cleared, so friend.dressup keeps
        // whatever id it held before for that slot.
        if (weaponDress != null)
            friend.dressup[(int)eEQUIPMENT_SLOT.WEAPON] = weaponDress.id;
        if (shieldDress != null)
            friend.dressup[(int)eEQUIPMENT_SLOT.SHIELD] = shieldDress.id;
        if (headDress != null)
            friend.dressup[(int)eEQUIPMENT_SLOT.HEAD] = headDress.id;
        if (upperDress != null)
            friend.dressup[(int)eEQUIPMENT_SLOT.UPPER] = upperDress.id;
        if (lowerDress != null)
            friend.dressup[(int)eEQUIPMENT_SLOT.LOWER] = lowerDress.id;
        if (a1Dress != null)
            friend.dressup[(int)eEQUIPMENT_SLOT.ACCESSORY1] = a1Dress.id;
        if (a2Dress != null)
            friend.dressup[(int)eEQUIPMENT_SLOT.ACCESSORY2] = a2Dress.id;
    }
    
    /// <summary>
    /// Copies one looked-up equipment record into a Friend equipment entry, including the orbs set
    /// in it. A null target is ignored.
    /// </summary>
    private void SaveEquipmentData(infoEquipmentUnique equip, bool isWeapon, Equipment o, string userId)
    {
        if (o == null)
            return;
        // A missing record only blanks the id; level and the orb lists keep their previous
        // contents.
        if (equip == null)
        {
            o.id = string.Empty;
            return;
        }

        o.id = equip.id;
        o.level = equip.buildup;
        // The three lists are cleared first so that calling this again replaces the orbs instead
        // of appending to them.
        o.skillOrbItemId.Clear();
        o.skillOrbExp.Clear();
        o.skillOrbId.Clear();


        for (int i = 0; i < equip.skillOrbIds.Length; ++i)
        {
            long uniqueid = equip.skillOrbIds[i];
            //下記に魔玉情報が入る
            infoSkillOrb skillOrb = SingletonMonoBehaviour<dbUser>.instance.GetSkillOrb(userId, isWeapon, uniqueid);
            // Orbs that cannot be found are skipped, and each found orb adds one entry to all
            // three lists together, keeping them the same length and index-aligned; ToBinary
            // relies on this by indexing skillOrbExp and skillOrbId with the loop index of
            // skillOrbItemId.
            if (skillOrb != null)
            {
                o.skillOrbItemId.Add(skillOrb.skillId);
                o.skillOrbExp.Add(skillOrb.exp);
                o.skillOrbId.Add(skillOrb.uniqueId);
            }
        }
    }  

    // 魔装、メンバーの状態
    public Dictionary<string, StatusAddition>[] status = new Dictionary<string, StatusAddition>[EnemyMax];
    /// <summary>
    /// Per slot, either null or an array of flags; after a load its length is at most 32 because
    /// the flags travel packed in one Int32.
    /// </summary>
    public bool[][] doActionArray = new bool[EnemyMax][];
    public string[] enemiesId = new string[EnemyMax];

    //[マップ依存変数]
    public int[] callFlag = new int[EnemyMax]; 
    public int[] enemyHp = new int[EnemyMax];//中央座標廃止時にindexずらし
    /// <summary>
    /// Three values per enemy are serialized: currentUseSkillIndex, skillCastWaitRestTime and
    /// skillGaugeChargedTime, in that order.
    /// </summary>
    public EnemyContinueData[] enemySkillGauge = new EnemyContinueData[EnemyMax]; 
    public Dictionary<string, StatusAddition>[] statusEnemy = new Dictionary<string, StatusAddition>[EnemyMax];
    public bool[][] doActionEnemyArray = new bool[EnemyMax][];

    /// <summary>
    /// comboNum and comboStack are written interleaved per slot (num, stack, num, stack, ...), not
    /// as two separate blocks.
    /// </summary>
    public int[] comboNum = new int[EnemyMax];
    public int[] comboStack = new int[EnemyMax]; 

    //[バトル依存変数] 行動順
    public int[] order_point = new int[EnemyMax * 2];
    public int action_order;
    /// <summary>
    /// Like order_point, this has EnemyMax * 2 = 8 entries, and both blocks loop over the array's
    /// own length, not over a count stored in the data.
    /// </summary>
    public int[] wait_turn = new int[EnemyMax * 2];
    public int localTurn;           // バトルのローカルターン
    public int firstAttackKind;     // 勝利/敗北
    public int fAtkTarget;          // プレイヤー側の優先攻撃対象
    public int eAtkTarget;          // 敵側の優先攻撃対象 

    /// <summary>
    /// Written as a count and then key/value pairs; on load Dictionary.Add throws on a repeated
    /// key, which aborts the whole Deserialize.
    /// </summary>
    public Dictionary<string, int> aiKeyCount = new Dictionary<string, int>();

    /// <summary>
    /// Serialized by its own ToBinary and FromBinary at a fixed point in the stream, so every field
    /// after it depends on those two methods consuming the same number of bytes.
    /// </summary>
    public SubMissionTarget.Data missionTarget = new SubMissionTarget.Data();

    public bool isAllDead;

    /// <summary>
    /// Stored as raw ticks.
    /// </summary>
    public TimeSpan detailId = TimeSpan.Zero;

    public string battleBackground;
    public string battleBGM;
    public string battleEvent;

    /// <summary>
    /// Stored as its int value; EndContinue and IsResumeTiming compare a requested timing against
    /// battleTiming.
    /// </summary>
    public enum Timing
    {
        BeforeBattle,
        AfterBattle,
        PlayingBattle,
        Start
    }

    #region File - Avairuable

    /// <summary>
    /// The path "&lt;account&gt;.save" under the SAVE location is rebuilt the same way in
    /// CheckHeader, Load and Save.
    /// </summary>
    public bool Exists()
    {
        string fname = account.ToString() + ".save";
        fname = ExternalUtil.CreateFullpath(fname, eLOAD_PATH.SAVE, false);
        return File.Exists(fname);
    }

    /// <summary>
    /// Returns false when the file is missing; otherwise loads it, passes it through
    /// Smilodon.Decrypt with 0 as the second argument (as Load does) and runs the byte-level check.
    /// </summary>
    public bool CheckHeader()
    {
        if (!Exists())
            return false;

        string fname = account.ToString() + ".save";
        fname = ExternalUtil.CreateFullpath(fname, eLOAD_PATH.SAVE, false);
        byte[] bytes = LocalFileUtil.LoadFile(fname);
        bytes = Smilodon.Decrypt(bytes, 0);
        return CheckHeader(bytes);
    }

    /// <summary>
    /// Expects bytes 0-3 to hold the hashed length, bytes 4-23 a 20-byte SHA1 and bytes 24-27 the
    /// version. The first 24 bytes of the caller's array are zeroed in place. Any exception, such
    /// as an array shorter than the stored length, makes the result false instead of propagating.
    /// </summary>
    public bool CheckHeader(byte[] bytes)
    {
        if (bytes == null)
            return false;
        try
        {
            int count = BitConverter.ToInt32(bytes, 0);
            byte[] sha1 = new byte[20];
            Array.Copy(bytes, 4, sha1, 0, 20);
            // Zeroing the header rebuilds the exact bytes Serialize hashed, because Serialize
            // computed the hash before writing the header over the zeros.
            for (int i = 0; i < 24; ++i)
                bytes[i] = 0;
            using (SHA1CryptoServiceProvider sha = new SHA1CryptoServiceProvider())
            {
                // Hashes only the first count bytes; bytes after that length do not affect the
                // result.
                byte[] computedHash = sha.ComputeHash(bytes, 0, count);
                sha.Clear();

                // All 20 bytes must match; the first difference returns false.
                for (int i = 0, j = computedHash.Length; i < j; ++i)
                {
                    if (sha1[i] != computedHash[i])
                        return false;
                }
            }

            // The version at offset 24 lies outside the zeroed header, so it is still intact here;
            // only an exact match with Version passes.
            int ver = BitConverter.ToInt32(bytes, 24);
            return ver == Version;
        }
        catch { return false; }
    }

    #endregion

    #region Serialize

    #region friend

    /// <summary>
    /// These methods have the Conditional attribute: a call to them stands only where EARTH_RESUME
    /// is defined, which Earth.csproj does for the whole build.
    /// </summary>
    [System.Diagnostics.Conditional("EARTH_RESUME")]
    static private void FromBinary(Friend friend, BinaryReader br)
    {
        // An empty userId means nothing else was written for the friend, matching ToBinary. The
        // equipment and dressup loops take their counts from the arrays' lengths, not from the
        // stream, so those lengths must be the same when reading as when writing.
        friend.userId = br.ReadString();
        if (!string.IsNullOrEmpty(friend.userId))
        {
            friend.name = br.ReadString();
            friend.level = br.ReadInt32();
            friend.sex = br.ReadInt32();
            friend.hair = br.ReadInt32();
            friend.hairColorType = br.ReadInt32();
            friend.face = br.ReadInt32();
            friend.skinColorType = br.ReadInt32();
            friend.decalColorType = br.ReadInt32();
            friend.job = br.ReadInt32();
            friend.friendReq = br.ReadBoolean();
            for (int i = 0; i < friend.equipment.Length; ++i)
            {
                friend.equipment[i].id = br.ReadString();
                friend.equipment[i].level = br.ReadInt32();
                // The orb count comes from the stream; each orb is a string, an Int32 and an
                // Int64, in the order ToBinary writes them.
                int ocount = br.ReadInt32();
                friend.equipment[i].skillOrbItemId.Clear();
                friend.equipment[i].skillOrbExp.Clear();
                friend.equipment[i].skillOrbId.Clear();
                for (int k = 0; k < ocount; ++k)
                {
                    friend.equipment[i].skillOrbItemId.Add(br.ReadString());
                    friend.equipment[i].skillOrbExp.Add(br.ReadInt32());
                    friend.equipment[i].skillOrbId.Add(br.ReadInt64());
                }
            }
            for (int k = 0; k < friend.dressup.Length; ++k)
                friend.dressup[k] = br.ReadString();
        }
    }
    #endregion

    /// <summary>
    /// Reads the current account's file, runs it through Smilodon.Decrypt and deserializes it. A
    /// missing file or a null result returns quietly with isLoaded unchanged. If Deserialize
    /// throws, the error is logged and isLoaded stays as it was, but fields read before the failure
    /// keep their new values. Load itself does not run CheckHeader.
    /// </summary>
    [System.Diagnostics.Conditional("EARTH_RESUME")]
    public void Load()
    {
        if (!Exists())
            return;

        string fname = account.ToString() + ".save";
        fname = ExternalUtil.CreateFullpath(fname, eLOAD_PATH.SAVE, false);
        byte[] bytes = LocalFileUtil.LoadFile(fname);
        if (bytes == null)
            return;

        bytes = Smilodon.Decrypt(bytes, 0);
        if (bytes == null)
            return;
        try
        {
            Deserialize(bytes);
        }
        catch
        {
            UnityEngine.Debug.LogError("Deserialize is Error!!");
            return;
        }

        isLoaded = true;
    }

    /// <summary>
    /// Accepts text produced by ToBase64. Text whose length is not a multiple of four is rejected
    /// before decoding; for example, a 10-character string gives 10 % 4 = 2 and returns at once.
    /// There is no Smilodon step here, and unlike Load the hash and version check runs first.
    /// Decoding or reading errors are swallowed, leaving isLoaded unchanged.
    /// </summary>
    [System.Diagnostics.Conditional("EARTH_RESUME")]
    public void FromBase64(string resumeData)
    {
        if (string.IsNullOrEmpty(resumeData))
            return;
        if (resumeData.Length % 4 != 0)
            return;
        try
        {
            byte[] bytes = Convert.FromBase64String(resumeData);
            if (CheckHeader(bytes))
            {
                Deserialize(bytes);
                isLoaded = true;
            }
        }
        catch { }
    }

    /// <summary>
    /// Skips the 24-byte header and reads every field in exactly the order Serialize writes them;
    /// any reordering on one side shifts all later reads. The version is read and stored, but not
    /// compared with Version here.
    /// </summary>
    [System.Diagnostics.Conditional("EARTH_RESUME")]
    private void Deserialize(byte[] bytes)
    {
        using (var stream = new MemoryStream(bytes))
        {
            var br = new BinaryReader(stream);
            br.BaseStream.Seek(24, SeekOrigin.Begin);

            version = br.ReadInt32();
            timeStamp = TimeSpan.FromTicks(br.ReadInt64());
            count = br.ReadInt32();

            missionId = ResumeSerializer.TryReadString(br);
            missionIndex = br.ReadInt32();
            countID = br.ReadInt32();
            battleIndex = br.ReadInt32();
            battleTiming = (Timing)br.ReadInt32();
            currentEventIdx = br.ReadInt32();
            time = TimeSpan.FromTicks(br.ReadInt64());

            encounterNo = br.ReadInt32();
            encounterStatus = br.ReadInt32();
            FromBinary(friend, br);
            for (int i = 0; i < EnemyMax; ++i)
            {
                hp[i] = br.ReadInt32();
            }

            for (int i = 0; i < EnemyMax; ++i)
            {
                skillGauge[i].identity();
                for (int p = 0; p < euiBattleChara.SkillNumMax; ++p)
                    skillGauge[i].skillGaugeChargedTime[p] = br.ReadSingle();
            }
            itemUIRecast.recastState = br.ReadInt32();
            itemUIRecast.restTime = br.ReadSingle();
            // scount is reused as the length prefix for item, cooking and progressDetail. Each
            // collection is cleared before filling, so a second load replaces the data instead of
            // merging with it.
            int scount = br.ReadInt32();
            item.Clear();
            for (int i = 0; i < scount; ++i)
            {
                string itemId = br.ReadString();
                int cnt = br.ReadInt32();
                // Dictionary.Add throws on a repeated item id, which aborts the load.
                item.Add(itemId, cnt);
            }
            scount = br.ReadInt32();
            cooking.Clear();
            for (int i = 0; i < scount; ++i)
            {
                cooking.Add(br.ReadString());
            }
            scount = br.ReadInt32();
            progressDetail.Clear();
            for (int i = 0; i < scount; ++i)
            {
                entityProgressDetails detail = new entityProgressDetails();
                detail.timespan = TimeSpan.FromTicks(br.ReadInt64());
                detail.type = br.ReadInt32();
                detail.eventid = ResumeSerializer.TryReadString(br);
                detail.enemyTeamId = ResumeSerializer.TryReadString(br);
                detail.enemyid1 = ResumeSerializer.TryReadString(br);
                detail.enemyid2 = ResumeSerializer.TryReadString(br);
                detail.enemyid3 = ResumeSerializer.TryReadString(br);
                detail.enemyid4 = ResumeSerializer.TryReadString(br);
                detail.treasureBoxId = ResumeSerializer.TryReadString(br);
                detail.itemid1 = ResumeSerializer.TryReadString(br);
                detail.itemnum1 = br.ReadInt32();
                detail.logid = ResumeSerializer.TryReadString(br);
                detail.logspan = TimeSpan.FromTicks(br.ReadInt64());
                // Each progress detail carries three length-prefixed lists: defeated-enemy flags,
                // added enemies as id/count pairs, and used items as id/count pairs.
                int ecount = br.ReadInt32();
                detail.defeatEnemys.Clear();
                for (int w = 0; w < ecount; ++w)
                    detail.defeatEnemys.Add(br.ReadBoolean());
                detail.openTreasure = br.ReadBoolean();
                int ucount = br.ReadInt32();
                detail.additionEnemies.Clear();
                for (int w = 0; w < ucount; ++w)
                {
                    string name = ResumeSerializer.TryReadString(br);
                    int monsterCount = br.ReadInt32();
                    commMonsterIdCnt monster = new commMonsterIdCnt(name, monsterCount);
                    detail.additionEnemies.Add(monster);
                }
                int ucount2 = br.ReadInt32();
                detail.useItems.Clear();
                for (int w = 0; w < ucount2; ++w)
                {
                    detail.useItems.Add(br.ReadString(), br.ReadInt32());
                }
                detail.rareItem = br.ReadInt32();
                // True means dungeon data follows, because Serialize writes d.commDungeonData !=
                // null; when false the detail keeps whatever commDungeonData its constructor gave
                // it.
                bool commDungeonNull = br.ReadBoolean();
                if (commDungeonNull)
                {
                    detail.commDungeonData = new SessionUtil.commDungeonBeginencounter();
                    detail.commDungeonData.teamId = ResumeSerializer.TryReadString(br);
                    // Same convention as above: true means a treasure block follows.
                    bool begintreasureNull = br.ReadBoolean();
                    if (begintreasureNull)
                    {
                        detail.commDungeonData.treasure = new SessionUtil.commTreasure();
                        detail.commDungeonData.treasure.rare = br.ReadInt32();
                        detail.commDungeonData.treasure.treasureBox = ResumeSerializer.TryReadString(br);
                        detail.commDungeonData.treasure.itemType = ResumeSerializer.TryReadString(br);
                        detail.commDungeonData.treasure.itemId1 = ResumeSerializer.TryReadString(br);
                        detail.commDungeonData.treasure.itemNum1 = br.ReadInt32();
                    }
                }
                detail.enemyHp1 = br.ReadInt32();
                detail.enemyHp2 = br.ReadInt32();
                detail.enemyHp3 = br.ReadInt32();
                detail.enemyHp4 = br.ReadInt32();
                detail.isUnique = br.ReadBoolean();

                progressDetail.Add(detail);
            }

            // 魔装、メンバーの状態
            for (int i=0; i<EnemyMax; ++i)
            {
                // Number of status entries for this party slot. With zero, status[i] is not reset
                // and keeps its previous value. Each entry's entity is not stored in the data; it
                // is looked up again from dbStatusChange by id.
                int count2 = br.ReadInt32();

                if (count2 > 0)
                {
                    status[i] = new Dictionary<string, StatusAddition>();

                    for (int j = 0; j < count2; ++j)
                    {
                        StatusAddition s = new StatusAddition();
                        s.id = ResumeSerializer.TryReadString(br);
                        s.count = br.ReadInt32();
                        s.rank = br.ReadInt32();
                        s.entity = dbStatusChange.instance.Get(s.id);

                        status[i].Add(s.id, s);
                    }
                }

                count2 = br.ReadInt32();

                // The cap keeps 1 << j inside the 32 bits of flagBit.
                if (count2 > 32)
                    count2 = 32;

                if (count2 > 0)
                {
                    doActionArray[i] = new bool[count2];

                    // The packed flags are present only when the count was positive, matching
                    // Serialize. Example: count 3 with flagBit 5 (binary 101) gives [true, false,
                    // true].
                    int flagBit = br.ReadInt32();

                    for (int j = 0; j < count2; ++j)
                    {
                        doActionArray[i][j] = (flagBit & (1 << j)) == 0 ? false : true;
                    }
                }
            }

            // Enemy ids, call flags and enemy HP follow as three separate blocks of EnemyMax
            // values each.
            for (int i = 0; i < EnemyMax; ++i)
            {
                enemiesId[i] = ResumeSerializer.TryReadString(br);
            }

            for (int i=0; i<EnemyMax; ++i)
            {
                callFlag[i] = br.ReadInt32();
            }

            for (int i = 0; i < EnemyMax; ++i)
            {
                enemyHp[i] = br.ReadInt32();
            }


            for (int i = 0; i < EnemyMax; ++i)
            {
                enemySkillGauge[i].currentUseSkillIndex = br.ReadInt32();
                enemySkillGauge[i].skillCastWaitRestTime = br.ReadSingle();
                enemySkillGauge[i].skillGaugeChargedTime = br.ReadSingle();
            }

            // Uses the same layout as the party status block above: a status count, entries of id,
            // count and rank, then a flag count and packed flags.
            for(int i=0; i<EnemyMax; ++i)
            {
                int count2 = br.ReadInt32();

                if (count2 > 0)
                {
                    statusEnemy[i] = new Dictionary<string, StatusAddition>();

                    for(int j=0; j<count2; ++j)
                    {
                        StatusAddition s = new StatusAddition();
                        s.id = ResumeSerializer.TryReadString(br);
                        s.count = br.ReadInt32();
                        s.rank = br.ReadInt32();
                        s.entity = dbStatusChange.instance.Get(s.id);

                        statusEnemy[i].Add(s.id, s);
                    }
                }

                count2 = br.ReadInt32();

                if (count2 > 32)
                    count2 = 32;

                if(count2 > 0)
                {
                    doActionEnemyArray[i] = new bool[count2];

                    int flagBit = br.ReadInt32();

                    for (int j = 0; j < count2; ++j)
                    {
                        doActionEnemyArray[i][j] = (flagBit & (1 << j)) == 0 ? false : true;
                    }
                }
            }

            for (int i = 0; i < EnemyMax; ++i)
            {
                comboNum[i] = br.ReadInt32();
                comboStack[i] = br.ReadInt32();
            }

            for(int i=0; i<order_point.Length; ++i)
            {
                order_point[i] = br.ReadInt32();
            }

            action_order = br.ReadInt32();

            for(int i=0; i<wait_turn.Length; ++i)
            {
                wait_turn[i] = br.ReadInt32();
            }

            localTurn = br.ReadInt32();
            firstAttackKind = br.ReadInt32();
            fAtkTarget = br.ReadInt32();
            eAtkTarget = br.ReadInt32();

            int aiKeyCountSize = br.ReadInt32();
            aiKeyCount.Clear();

            for (int i=0; i<aiKeyCountSize; ++i)
            {
                string key = ResumeSerializer.TryReadString(br);
                int value = br.ReadInt32();
                aiKeyCount.Add(key, value);
            }

            // Everything after this call depends on missionTarget.FromBinary consuming exactly the
            // bytes its ToBinary wrote.
            missionTarget.FromBinary(br);

            isAllDead = br.ReadBoolean();

            detailId = TimeSpan.FromTicks(br.ReadInt64());

            battleBackground = ResumeSerializer.TryReadString(br);
            battleBGM = ResumeSerializer.TryReadString(br);
            battleEvent = ResumeSerializer.TryReadString(br);

            // Always created anew; when the saved object was null, Serialize wrote progressId 0
            // and an encounter count of 0, so this ends up with an empty encounter list.
            commDungeonStartData = new SessionUtil.commDungeonStart();
            commDungeonStartData.progressId = br.ReadInt64();
            int Count = br.ReadInt32();

            commDungeonStartData.encounters = new List<SessionUtil.commDungeonBeginencounter>();
            for (int i = 0; i < Count; i++)
            {
                SessionUtil.commDungeonBeginencounter encounter = new SessionUtil.commDungeonBeginencounter();
                encounter.teamId = ResumeSerializer.TryReadString(br);
                bool treasureNull = br.ReadBoolean();
                // True means a treasure follows, written as itemId1, itemNum1, itemType, rare and
                // treasureBox, which differs from the field order inside progress details.
                if (treasureNull)
                {
                    encounter.treasure = new SessionUtil.commTreasure();
                    encounter.treasure.itemId1 = ResumeSerializer.TryReadString(br);
                    encounter.treasure.itemNum1 = br.ReadInt32();
                    encounter.treasure.itemType = ResumeSerializer.TryReadString(br);
                    encounter.treasure.rare = br.ReadInt32();
                    encounter.treasure.treasureBox = ResumeSerializer.TryReadString(br);
                }
                else
                {
                    encounter.treasure = null;
                }
                commDungeonStartData.encounters.Add(encounter);
            }
        }
    }
    #region Platform

    /// <summary>
    /// Returns the singleton in every case. If nothing valid is read, it comes back with IsLoaded
    /// still false; without EARTH_RESUME the Load call is not compiled in at all.
    /// </summary>
    public static SubResumeParty LoadAndCreate()
    {
        instance.Load();
        return instance;
    }
    #endregion

    /// <summary>
    /// Writes a null or empty userId as a single empty string and nothing else. Otherwise it writes
    /// the friend fields, every equipment entry with its orbs as count plus (string, int, long)
    /// triples, and every dressup id. Null strings that are coalesced become empty strings, which
    /// FromBinary reads back as empty rather than null.
    /// </summary>
    [System.Diagnostics.Conditional("EARTH_RESUME")]
    static private void ToBinary(Friend friend, BinaryWriter bw)
    {
        bw.Write(friend.userId ?? string.Empty);
        if (!string.IsNullOrEmpty(friend.userId))
        {
            bw.Write(friend.name);
            bw.Write(friend.level);
            bw.Write(friend.sex);
            bw.Write(friend.hair);
            bw.Write(friend.hairColorType);
            bw.Write(friend.face);
            bw.Write(friend.skinColorType);
            bw.Write(friend.decalColorType);
            bw.Write(friend.job);
            bw.Write(friend.friendReq);
            for (int i = 0; i < friend.equipment.Length; ++i)
            {
                bw.Write(friend.equipment[i].id ?? string.Empty);
                bw.Write(friend.equipment[i].level);
                // The orb count is taken from skillOrbItemId alone, and skillOrbExp and skillOrbId
                // are indexed with the same k.
                bw.Write(friend.equipment[i].skillOrbItemId.Count);
                for (int k = 0; k < friend.equipment[i].skillOrbItemId.Count; ++k)
                {
                    bw.Write(friend.equipment[i].skillOrbItemId[k] ?? string.Empty);
                    bw.Write(friend.equipment[i].skillOrbExp[k]);
                    bw.Write(friend.equipment[i].skillOrbId[k]);
                }
            }
            for (int i = 0; i < friend.dressup.Length; ++i)
                bw.Write(friend.dressup[i] ?? string.Empty);
        }
    }

    /// <summary>
    /// Serializes, passes the buffer through Smilodon.Encrypt with 0 as the second argument and
    /// stores it under the current account's file name, replacing any earlier file. Each call
    /// raises count.
    /// </summary>
    [System.Diagnostics.Conditional("EARTH_RESUME")]
    public void Save()
    {
        string fname = account.ToString() + ".save";
        fname = ExternalUtil.CreateFullpath(fname, eLOAD_PATH.SAVE, false);
        byte[] bytes = Serialize();
        bytes = Smilodon.Encrypt(bytes, 0);
        LocalFileUtil.StoreFile(fname, bytes);
    }
    /// <summary>
    /// Serializes without the Smilodon step, so the text holds the plain buffer with its hash
    /// header, which is what FromBase64 checks. Like Save, it raises count.
    /// </summary>
    public string ToBase64()
    {
        var bytes = Serialize();
        return Convert.ToBase64String(bytes);
    }

    /// <summary>
    /// Builds the full buffer: a reserved header, the body in the order Deserialize reads it, and
    /// then the header holding the length and a SHA1.
    /// </summary>
    private byte[] Serialize()
    {
        byte[] bytes = null;
        using (var memStream = new MemoryStream())
        {
            var bw = new BinaryWriter(memStream);
            // Seeking an empty MemoryStream to 24 and then writing leaves 24 zero bytes at the
            // front, which become the header later.
            bw.Seek(24, SeekOrigin.Begin);

            // Writes the constant Version, not the version field, so re-saving loaded data always
            // stamps the current layout.
            bw.Write(Version);
            bw.Write(DateTime.Now.Ticks);
            // The value before the increment is stored.
            bw.Write(count);
            ++count;

            bw.Write(missionId ?? string.Empty);
            bw.Write(missionIndex);
            bw.Write(countID);
            bw.Write(battleIndex);
            bw.Write((int)battleTiming);
            bw.Write(currentEventIdx);
            bw.Write(time.Ticks);

            bw.Write(encounterNo);
            bw.Write(encounterStatus);
            ToBinary(friend, bw);

            for (int i = 0; i < EnemyMax; ++i)
            {
                bw.Write(hp[i]);
            }


            for (int i = 0; i < EnemyMax; ++i)
            {
                for (int j = 0; j < euiBattleChara.SkillNumMax; ++j)
                    bw.Write(skillGauge[i].skillGaugeChargedTime[j]);
            }
            bw.Write(itemUIRecast.recastState);
            bw.Write(itemUIRecast.restTime);

            // A null collection is written as count 0, which Deserialize reads back as an empty
            // collection.
            if (item != null)
            {
                bw.Write(item.Count);
                foreach (var i in item)
                {
                    bw.Write(i.Key);
                    bw.Write(i.Value);
                }
            }
            else
                bw.Write(0);
            if (cooking != null)
            {
                bw.Write(cooking.Count);
                foreach (var i in cooking)
                {
                    bw.Write(i);
                }
            }
            else
                bw.Write(0);
            if (progressDetail != null)
            {
                bw.Write(progressDetail.Count);
                foreach (var d in progressDetail)
                {
                    bw.Write(d.timespan.Ticks);
                    bw.Write(d.type);
                    bw.Write(d.eventid ?? string.Empty);

                    bw.Write(d.enemyTeamId ?? string.Empty);
                    bw.Write(d.enemyid1 ?? string.Empty);
                    bw.Write(d.enemyid2 ?? string.Empty);
                    bw.Write(d.enemyid3 ?? string.Empty);
                    bw.Write(d.enemyid4 ?? string.Empty);

                    bw.Write(d.treasureBoxId ?? string.Empty);
                    bw.Write(d.itemid1 ?? string.Empty);
                    bw.Write(d.itemnum1);
                    bw.Write(d.logid ?? string.Empty);
                    bw.Write(d.logspan.Ticks);
                    bw.Write(d.defeatEnemys.Count);
                    foreach (var e in d.defeatEnemys)
                        bw.Write(e);
                    bw.Write(d.openTreasure);
                    bw.Write(d.additionEnemies.Count);
                    foreach (var monster in d.additionEnemies)
                    {
                        bw.Write(monster.monsterId);
                        bw.Write(monster.monsterCnt);
                    }
                    bw.Write(d.useItems.Count);
                    foreach (var x in d.useItems)
                    {
                        bw.Write(x.Key);
                        bw.Write(x.Value);
                    }
                    bw.Write(d.rareItem);

                    // A presence flag is written before optional data, and the payload follows
                    // only when it is true.
                    bw.Write(d.commDungeonData != null);
                    if (d.commDungeonData != null)
                    {
                        bw.Write(d.commDungeonData.teamId ?? string.Empty);

                        bw.Write(d.commDungeonData.treasure != null);
                        if (d.commDungeonData.treasure != null)
                        {
                            bw.Write(d.commDungeonData.treasure.rare);
                            bw.Write(d.commDungeonData.treasure.treasureBox ?? string.Empty);
                            bw.Write(d.commDungeonData.treasure.itemType ?? string.Empty);
                            bw.Write(d.commDungeonData.treasure.itemId1 ?? string.Empty);
                            bw.Write(d.commDungeonData.treasure.itemNum1);
                        }
                    }

                    bw.Write(d.enemyHp1);
                    bw.Write(d.enemyHp2);
                    bw.Write(d.enemyHp3);
                    bw.Write(d.enemyHp4);
                    bw.Write(d.isUnique);
                }
            }
            else
                bw.Write(0);


            // 魔装、メンバーの状態
            for (int i = 0; i < EnemyMax; ++i)
            {
                // Writes zero for a null dictionary, so a slot that had no statuses costs only the
                // count.
                int count = (status[i] != null) ? status[i].Count : 0;

                bw.Write(count);

                if (count > 0)
                {
                    foreach(var s in status[i])
                    {
                        bw.Write(s.Key);
                        bw.Write(s.Value.count);
                        bw.Write(s.Value.rank);
                    }
                }

                count = (doActionArray[i] != null) ? doActionArray[i].Length : 0;
                bw.Write(count);

                if (count > 0)
                {
                    // Packs the flags into one Int32, bit j for index j; for example [true, false,
                    // true] gives 1 | 4 = 5.
                    int flagBit = 0;
                    for (int j = 0; j < count; ++j)
                    {
                        if (doActionArray[i][j])
                            flagBit |= 1 << (j & 0x1f);
                    }

                    bw.Write(flagBit);
                }
            }

            for (int i = 0; i < EnemyMax; ++i)
            {
                bw.Write(enemiesId[i] ?? string.Empty);
            }
            
            for (int i = 0; i < EnemyMax; ++i)
            {
                bw.Write(callFlag[i]);
            }

            for (int i = 0; i < EnemyMax; ++i)
            {
                bw.Write(enemyHp[i]);
            }
            
            for (int i = 0; i < EnemyMax; ++i)
            {
                bw.Write(enemySkillGauge[i].currentUseSkillIndex);
                bw.Write(enemySkillGauge[i].skillCastWaitRestTime);
                bw.Write(enemySkillGauge[i].skillGaugeChargedTime);
            }
            
            for(int i=0; i<EnemyMax; ++i)
            {
                int count = (statusEnemy[i] != null) ? statusEnemy[i].Count : 0;

                bw.Write(count);

                if (count > 0)
                {
                    foreach (var s in statusEnemy[i])
                    {
                        bw.Write(s.Key);
                        bw.Write(s.Value.count);
                        bw.Write(s.Value.rank);
                    }
                }

                count = (doActionEnemyArray[i] != null) ? doActionEnemyArray[i].Length : 0;
                bw.Write(count);

                if (count > 0)
                {
                    int flagBit = 0;
                    for (int j = 0; j < count; ++j)
                    {
                        if (doActionEnemyArray[i][j])
                            flagBit |= 1 << (j & 0x1f);
                    }

                    bw.Write(flagBit);
                }
            }

            for(int i=0; i<EnemyMax; ++i)
            {
                bw.Write(comboNum[i]);
                bw.Write(comboStack[i]);
            }

            for (int i=0; i<order_point.Length; ++i)
            {
                bw.Write(order_point[i]);
            }

            bw.Write(action_order);

            for(int i=0; i<wait_turn.Length; ++i)
            {
                bw.Write(wait_turn[i]);
            }

            bw.Write(localTurn);
            bw.Write(firstAttackKind);
            bw.Write(fAtkTarget);
            bw.Write(eAtkTarget);

            int aiKeyCountSize = aiKeyCount.Count;
            bw.Write(aiKeyCountSize);
            foreach(var akc in aiKeyCount)
            {
                bw.Write(akc.Key);
                bw.Write(akc.Value);
            }

            missionTarget.ToBinary(bw);

            bw.Write(isAllDead);

            bw.Write(detailId.Ticks);

            bw.Write(battleBackground ?? string.Empty);
            bw.Write(battleBGM ?? string.Empty);
            bw.Write(battleEvent ?? string.Empty);

            if (commDungeonStartData != null)
            {
                bw.Write(commDungeonStartData.progressId);
                bw.Write(commDungeonStartData.encounters.Count);
                var count = commDungeonStartData.encounters.Count;
                for (int i = 0; i < count; ++i)
                {
                    var encounter = commDungeonStartData.encounters[i];
                    bw.Write(encounter.teamId ?? string.Empty);
                    var treasureNull = encounter.treasure != null;
                    bw.Write(treasureNull);
                    if (encounter.treasure != null)
                    {
                        bw.Write(encounter.treasure.itemId1 ?? string.Empty);
                        bw.Write(encounter.treasure.itemNum1);
                        bw.Write(encounter.treasure.itemType ?? string.Empty);
                        bw.Write(encounter.treasure.rare);
                        bw.Write(encounter.treasure.treasureBox ?? string.Empty);
                    }
                }
            }
            else
            {
                // An empty progressId (Int64) and encounter count (Int32), as Deserialize reads them.
                bw.Write(0L);
                bw.Write(0);
            }

            // ハッシュ用ヘッダの出力
            using (var sha = new SHA1CryptoServiceProvider())
            {
                // The length includes the 24 zero header bytes; for example, a 976-byte body gives
                // 1000, which is stored in the header and used as the hash length.
                int count = (int)memStream.Length;
                // GetBuffer returns the stream's internal array, which can be longer than Length,
                // so the hash is limited to count.
                byte[] hash = sha.ComputeHash(memStream.GetBuffer(), 0, count);
                sha.Clear();

                // The header is written after hashing, so the stored hash covers a zeroed header;
                // CheckHeader zeroes those bytes again before comparing.
                bw.Seek(0, SeekOrigin.Begin);
                bw.Write(count);
                bw.Write(hash, 0, hash.Length);
            }
            // The returned array is the internal buffer and can run past count; bytes after count
            // are outside the hash, and Deserialize never reaches them because it reads a fixed
            // sequence of fields.
            bytes = memStream.GetBuffer();
        }

        return bytes;
    }
    #endregion

    /// <summary>
    /// Deletes the file for the account active at the time of the call.
    /// </summary>
    [System.Diagnostics.Conditional("EARTH_RESUME")]
    public void Delete()
    {
        Delete(account);
    }

    /// <summary>
    /// Deletes "&lt;i&gt;.save" when it exists, replaces the singleton with a new object, and also
    /// clears isLoaded and count on this object, so any caller still holding the old reference sees
    /// it as unloaded.
    /// </summary>
    [System.Diagnostics.Conditional("EARTH_RESUME")]
    public void Delete(int i)
    {
        string fname = ExternalUtil.CreateFullpath(GetFilenameFromIdx(i), eLOAD_PATH.SAVE, false);
        if (File.Exists(fname))
            File.Delete(fname);

        _instance = new SubResumeParty();
        isLoaded = false;
        count = 0;
    }

    /// <summary>
    /// Produces the same "&lt;index&gt;.save" name that Exists, Load and Save build from account.
    /// </summary>
    public string GetFilenameFromIdx(int idx)
    {
        var fname = idx.ToString() + ".save";
        return fname;
    }

    /// <summary>
    /// Same result as IsLoaded.
    /// </summary>
    public bool IsContinue()
    {
        return IsLoaded;
    }
    /// <summary>
    /// Ends the resume only for the timing it was saved at; for example, with battleTiming
    /// AfterBattle, EndContinue(BeforeBattle) leaves isLoaded true.
    /// </summary>
    [System.Diagnostics.Conditional("EARTH_RESUME")]
    public void EndContinue(Timing timing)
    {
        if (battleTiming == timing)
            isLoaded = false;
    }

    /// <summary>
    /// Compares only the timing and does not look at isLoaded, so it can be true for data that was
    /// never loaded.
    /// </summary>
    public bool IsResumeTiming(Timing timing)
    {
        return (timing == battleTiming);
    }

}
