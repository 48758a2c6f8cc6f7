/*
 * Drives one party's mission from a MonoBehaviour. Setup starts CoroutineSetup, which asks the
 * progress manager whether the party is running. It then builds the party layer, camera hooks and
 * effect manager in CreateWindow, and requests the progress log, whose header, detail and end
 * callbacks fill m_scenes and start CoroutineUpdate. CoroutineUpdate runs CoroutineInit, applies
 * ResumeMission when a resume is pending, then plays the time-sorted scenes one by one as the
 * mission clock nowSpan advances, saving SubResumeParty data around each battle or treasure scene.
 * Skill orders go into skillOrderList in single play or out through the connection in multiplayer.
 * When the scenes run out or a forced end is flagged, the loop sends goal or giveup requests,
 * waits on the result windows, restores sound, speed and fade state, and calls Close.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using nav;


/// <summary>
/// 班ごとの毎フレーム更新処理
/// </summary>
public class SubParty : MonoBehaviour
{
    //--------------------------------------------------
    // 定数.
    //--------------------------------------------------

    /** スキルオーブの登録情報 */
    public class SkillOrder
    {
        public int order = 0;			/** スキルオーブを登録した宣言者の番号 */
        public string skill = null;		/** 登録されたスキル名 */
        public bool use = false;		/** スキル発動中状態のフラグ */
        public int targetOrder = 0;		/** スキルオーブの対象者の番号 */
        public bool instancy = false;	/** 即効性か否か */
        public float count = 0f;		/** スキル発動までの経過時間 */
        /// <summary>
        /// Orb that produced this order. It is set only by AddSkillOrderOrb, so orders queued by
        /// name through AddSkillOrderLevel or AddSkillOrder leave it null.
        /// </summary>
        public infoSkillOrb orbId = null;
        /// <summary>
        /// Skill level as passed to AddSkillOrderBase; AddSkillOrder always passes 1.
        /// </summary>
        public int level = 0;
    };

    /**
     * パーティ内効果.
     */
    public enum ePartyInvoke
    {
        RareDropRate,   /** レアドロップ率 */
        GoldRate,       /** ゴールド獲得量 */
        ExpRate,		/** 取得経験率 */
        RareMonsterRate,/** レアモンスター出現率 */
        LuckRate,		/** ラック増加率 **/
        LuckAdd,		/** ラック増加数 **/

        /// <summary>
        /// Count of effect kinds, not an effect. It sizes partyInvoke, and GetPartyInvoke,
        /// AddPartyInvoke and MulPartyInvoke reject any kind at or above it.
        /// </summary>
        Num,
    }

    /**
     * 敵専用スキル管理用構造体
     */
    public class SkillSetData
    {
        /// <summary>
        /// Match depth written by updateSkillSetList: 0 when nothing matches or a positive skillCt
        /// cleared the state, 1 when only the first skill fits some set, and up to 4 when all four
        /// slots fit.
        /// </summary>
        public int skillSetPermission;
        /// <summary>
        /// One HashSet of candidate skill ids per slot position. Level 0 holds every known set's
        /// first skill, and levels 1 to 3 hold the ids that may come next in that slot given the
        /// current first skill.
        /// </summary>
        public List<HashSet<string>> skillIDGuideListList;

        /// <summary>
        /// Id of the set whose four skills all match the current list; reset to empty at the start
        /// of every updateSkillSetList call.
        /// </summary>
        private string playSkillSetId = string.Empty;
        /// <summary>
        /// Cached subset of skillSetListAll whose first skill equals the current first skill, so
        /// the full list is searched only when that skill changes.
        /// </summary>
        private List<entityTriggerSkillSet> permissionSkillSet;
        /// <summary>
        /// Every skill set the trigger-skill-set database returned for the lists given to
        /// initSkillSetData.
        /// </summary>
        private List<entityTriggerSkillSet> skillSetListAll;

        /// <summary>
        /// Read-only view of the fully matched set id; empty until all four slots match one set.
        /// </summary>
        public string SkillSetId
        {
            get { return playSkillSetId; }
        }

        /// <summary>
        /// Called once per mission from CoroutineInit on the client that plays the enemy side, with
        /// one skill list per party member.
        /// </summary>
        public void initSkillSetData(List<List<string>> skillListList)
        {
            skillSetListAll = SingletonMonoBehaviour<dbTriggerSkillSet>.instance.GetSkillSetList(skillListList);

            if (skillIDGuideListList == null)
            {
                skillIDGuideListList = new List<HashSet<string>>();
            }
            // Adds four guide levels, one for each skill slot position. Calling this again appends
            // four more rather than replacing them.
            for (int i = 0; i < 4; i++)
            {
                skillIDGuideListList.Add(new HashSet<string>());
            }

            if (skillSetListAll != null)
            {
                foreach (entityTriggerSkillSet tes in skillSetListAll)
                {
                    // Every set's first skill goes into level 0; duplicates collapse because the
                    // level is a HashSet.
                    skillIDGuideListList[0].Add(tes.SkillId[0]);
                }
            }
        }

        /// <summary>
        /// Compares the four chosen skills in skillList against the cached sets and refills guide
        /// levels 1 to 3, skillSetPermission and SkillSetId from the result.
        /// </summary>
        public void updateSkillSetList(List<string> skillList, int skillCt)
        {
            // Both results are reset first, so every early return below leaves "no match" behind.
            playSkillSetId = string.Empty;
            skillSetPermission = 0;
            if (skillIDGuideListList == null)
            {
                return;
            }
            // A positive skillCt clears every guide level, including level 0, and resets the
            // result. The level 0 guide filled by initSkillSetData is then not rebuilt by this
            // method.
            if (skillCt > 0)
            {
                for (int i = 0; i < skillIDGuideListList.Count; i++)
                {
                    skillIDGuideListList[i].Clear();
                }
                return;
            }
            // Level 0 is skipped here so the first-slot candidates from initSkillSetData survive a
            // normal update.
            for (int i = 1; i < skillIDGuideListList.Count; i++)
            {
                skillIDGuideListList[i].Clear();
            }

            if (skillSetListAll == null) { return; }
            if (skillList == null) { return; }

            // The cached candidate sets are rebuilt only when the first skill changes. skillList
            // must have exactly 4 entries, and this assumes permissionSkillSet is either null or
            // non-empty.
            if (permissionSkillSet == null || (permissionSkillSet[0].SkillId[0] != skillList[0]))
            {
                permissionSkillSet = null;
                if (!string.IsNullOrEmpty(skillList[0]) && skillList.Count == 4)
                {
                    // FindAll returns an empty list rather than null when no set starts with this
                    // skill, which the Count check below relies on.
                    List<entityTriggerSkillSet> tesl = skillSetListAll.FindAll(a => a.SkillId[0] == skillList[0]);
                    if (tesl.Count > 0)
                    {
                        permissionSkillSet = tesl;
                    }
                }
            }

            if (permissionSkillSet != null)
            {
                // Every cached set was picked by its first skill, so reaching here already means a
                // depth-1 match.
                skillSetPermission = 1;
                List<List<string>> permissionIDList = new List<List<string>>();
                for (int i = 0; i < permissionSkillSet.Count; i++)
                {
                    List<string> idList = new List<string>();
                    // Example trace: skillList A,B,C,X and set A,B,C,D. Slot 1 adds B and matches
                    // (depth 2), slot 2 adds C and matches (depth 3), slot 3 adds D and breaks.
                    // playSetSkillPermission ends at 3, so SkillSetId stays empty.
                    entityTriggerSkillSet tes = permissionSkillSet[i];
                    int playSetSkillPermission = 0;
                    // Checks slots 1..3 in order and stops at the first mismatch. The mismatching
                    // id is still added to the guide. skillSetPermission records the deepest match
                    // over all sets: 1 means only the first skill matched, and 4 means all four
                    // matched, which picks this set's id.
                    for (int j = 1; j < 4; j++)
                    {
                        // The slot's id is added before the comparison, so the guide also offers
                        // the next skill of a set that stops matching here.
                        idList.Add(tes.SkillId[j]);
                        if (tes.SkillId[j] != skillList[j])
                        {
                            break;
                        }
                        // A set records a depth only when it beats the best found so far. A later
                        // set reaching the same depth leaves its own playSetSkillPermission at 0,
                        // so with two full matches the first set's id is kept.
                        if (skillSetPermission < j + 1)
                        {
                            skillSetPermission = j + 1;
                            playSetSkillPermission = skillSetPermission;
                        }
                    }
                    // One idList per cached set, holding the ids from slot 1 up to and including
                    // the first mismatch.
                    permissionIDList.Add(idList);
                    if (playSetSkillPermission == 4)
                    {
                        playSkillSetId = tes.id;
                    }
                }

                // Each idList entry goes to the guide level of its slot: idList[0] is slot 1 and
                // lands in level 1, idList[1] in level 2, idList[2] in level 3.
                for (int i = 0; i < permissionIDList.Count; i++)
                {
                    List<string> idList = permissionIDList[i];
                    for (int j = 0; j < idList.Count; j++)
                    {
                        skillIDGuideListList[j + 1].Add(idList[j]);
                    }
                }
            }
        }
    }

    /// <summary>
    /// ステータス付加情報.
    /// </summary>
    public class AddStatusData
    {
        public string id;   /** ステータスID */
        public int order;   /** 対象者の番号 */
        public int addCount;/** 追加ターン数 */
    }
    //--------------------------------------------------
    // デリゲート.
    //--------------------------------------------------
    /// <summary>
    /// 毎フレーム管理用デリゲート
    /// </summary>
    private delegate void SceneUpdater();

    /// <summary>
    /// ユニットロード用デリゲート.
    /// </summary>
    private delegate void UnitLoader();
    /// <summary>
    /// カメラ演出による再生
    /// </summary>
    public delegate void EndCameraDirectionCallBack();


    //--------------------------------------------------
    // メンバ.
    //--------------------------------------------------
    protected IEnumerator m_preLoadSubParty = null;
    /// <summary>
    /// パーティメンバーリスト
    /// </summary>
    public List<SubChara> m_members = null;
    /// <summary>
    /// 敵パーティリスト
    /// </summary>
    public List<SubChara> m_enemies = null;
    /// <summary>
    /// シーンクラス
    /// </summary>
    protected List<SubScene> m_scenes = null;
    
    /// <summary>
    /// デバッグ用シーン
    /// </summary>
    protected SubScene m_debugScene = null;
    /// <summary>
    /// コルーチン.
    /// </summary>
    protected IEnumerator m_coroutine = null;
    /// <summary>
    /// パーティに固有のレイヤーを実装するかもしれん
    /// 現在はm_layerのみ
    /// </summary>
    protected int m_layer = 0;
    /// <summary>
    /// 同上、以下クラスに配置していくかも
    /// </summary>
    protected Transform m_layerRoot = null;
    /// <summary>
    /// 同上
    /// </summary>
    protected Transform m_camera = null;
    /// <summary>
    /// UI camera transform; nothing in this class sets or reads it besides the declaration.
    /// </summary>
    protected Transform m_uiCamera = null;
    /// <summary>
    /// Camera whose target texture Clear detaches before the render texture is destroyed.
    /// </summary>
    protected Transform m_walkCamera = null;
    /// <summary>
    /// Render texture for the party view. IsWindow treats its presence as "window created", and
    /// Clear destroys it.
    /// </summary>
    protected RenderTexture m_texture = null;
    /// <summary>
    /// 背景管理クラス
    /// </summary>
    public SubPartyBG m_bg = null;
    /// <summary>
    /// Background scroll coroutine. StartBGUpdate starts it only when this is null, and Clear stops
    /// it and sets it back to null.
    /// </summary>
    protected IEnumerator m_corBGScroll = null;
    /// <summary>
    /// Backing field for isWalking; set through the property so animations and camera follow the
    /// change.
    /// </summary>
    protected bool m_isWalking = false;
    /// <summary>
    /// Set true at the top of CoroutineUpdate and read through HasStarted.
    /// </summary>
    protected bool m_hasStarted = false;

    /// <summary>
    /// カメラスクリプト
    /// </summary>
    public SubCamera m_camScript = null;
    /// <summary>
    /// Backing field for isEndSetup; CoroutineInit sets it true once members and background are
    /// ready.
    /// </summary>
    private bool m_isEndSetup;
    /// <summary>
    /// Set true by CoroutinePreLoadBG after the background is created. CoroutineInit waits on it
    /// before checking members.
    /// </summary>
    public bool m_isDungeonSetup;
    /// <summary>
    /// 歩き登場演出を省略するか
    /// </summary>
    public bool m_cutWalkDirection = false;
    /// <summary>
    /// カメラ演出
    /// </summary>
    public SubCameraDirection subCamDirect = null;
    /// <summary>
    /// フェード演出
    /// </summary>
    public BattleEncountEffect m_fade = null;
    /// <summary>
    /// フェード演出
    /// </summary>
    public BattleEncountEffect m_fadeDungeon = null;
    /// <summary>
    /// スポット演出
    /// </summary>
    public SpotEffect m_spot = null;

    /// <summary>
    /// 進行度管理用
    /// </summary>
    public int sceneIndex = 0;
    /// <summary>
    /// ボス戦か
    /// </summary>
    public bool isBossBattle = false;
    /// <summary>
    /// 特殊ボス戦か
    /// </summary>
    public bool isSpecialBoss = false;
    /// <summary>
    /// 合体スキル重複カウンタ
    /// </summary>
    public int fusionSkillCount = 0;
    /// <summary>
    /// エフェクト管理クラス.
    /// </summary>
    public SubEffectManager effectManager = null;
    /// <summary>
    /// スキルオーブの登録リスト
    /// </summary>
    public List<SkillOrder> skillOrderList = new List<SkillOrder>();
    /// <summary>
    /// ミッション後か否か.
    /// </summary>
    public bool isAfterMission = false;
    /// <summary>
    /// リザルト中か否か.
    /// </summary>
    public bool isResult = false;
    /// <summary>
    /// ミッション達成
    /// </summary>
    public bool isMissionTarget = false;
    /// <summary>
    /// クリア
    /// </summary>
    public bool isClearMission = false;
    /// <summary>
    /// フレンド申請か否かのフラグ
    /// </summary>
    public bool isFriendRequest = false;
    /// <summary>
    /// Mission target tracker. CoroutineInit fills it from the dungeon's targets and the member
    /// count, the goal step checks it, and SaveResumeData stores its data.
    /// </summary>
    public SubMissionTarget resultData = new SubMissionTarget();

    /// <summary>
    /// 料理リスト.
    /// </summary>
    public List<string> CookingList = null;

    /// <summary>
    /// パーティ内効果.
    /// </summary>
    float[] partyInvoke = new float[(int)ePartyInvoke.Num];

    /// <summary>
    /// 逃走可能か.
    /// </summary>
    public bool canEscapeBattle = true;

    /// <summary>
    /// 現在経過時間.
    /// </summary>
    private TimeSpan nowSpan = new TimeSpan();
    /// <summary>
    /// ユニットロードデリゲート.
    /// </summary>
    private SubParty.UnitLoader unitLoader;
    
    /// <summary>
    /// ミッションスタート演出オンオフフラグ
    /// ミッションリトライ・レジューム時には演出を再生しない
    /// </summary>
    public bool playMissionStartEffect = false;
    
    /// <summary>
    /// マルチプレイ用．フレンド登録用IDを保存しておく配列．
    /// 一人抜けたら変わる．
    /// </summary>
    private workObject[] friend = null;
    
    /// <summary>
    /// マルチプレイ用．途中退出処理用のフラグ
    /// </summary>
    private bool requireRetire = false;
    
    /// <summary>
    /// エンカウント中フラグ
    /// </summary>
    public bool isEncountSession = false;

    /// <summary>
    /// スキルセットデータ
    /// </summary>
    public SkillSetData skillsetData = new SkillSetData();

    /// <summary>出撃情報（config: ゲームオーバー推奨アイテム要求に渡す設定）</summary>
    public class PartyInfo
    {
        /// <summary>
        /// Configuration string carried with the sortie information; nothing in this class reads
        /// it.
        /// </summary>
        public string config;
    }
    /// <summary>
    /// Created with the party, so callers can set info.config without a null check.
    /// </summary>
    public PartyInfo info = new PartyInfo();

    /// <summary>
    /// 進行中かどうかを管理するデリゲート
    /// </summary>
    private SubParty.SceneUpdater sceneUpdater;
    /// <summary>
    /// カメラ演出中かどうか
    /// </summary>
    public bool isBossDirection = false;
    /// <summary>
    /// Seconds left for the AppearDefault camera effect; StartCameraDirection sets 0.25 and
    /// AppearDefaultUpdater counts it down.
    /// </summary>
    public float camDirectCount = 0;
    /// <summary>
    /// Optional hook run by EndCameraDirection after the gauges restart; set through
    /// SetEndCameraDirectionCallBack.
    /// </summary>
    public EndCameraDirectionCallBack ECDCallBack = null;

    /// <summary>
    /// ステータス付加リスト.
    /// </summary>
    public List<AddStatusData> addStatusList = new List<AddStatusData>();

    /// <summary>
    /// 現在経過時間進めるか否か.
    /// </summary>
    public bool countUpNowSpan = true;

    /// <summary>
    /// One of the two flags that make IsBattleWait report true.
    /// </summary>
    public bool battleWaitCommand { get; set; }
    /// <summary>
    /// Second flag checked by IsBattleWait alongside battleWaitCommand.
    /// </summary>
    public bool dbgBattleWaitCommand { get; set; }
    /// <summary>
    /// When false, PlayAllGauge skips the UI gauge start but still sends the battle start to the
    /// scripts.
    /// </summary>
    private bool enablePlayAllGauge = true;

    /// <summary>
    /// True when either wait flag is set. Comparing dbgBattleWaitCommand with a true local gives
    /// the same result as testing the flag itself.
    /// </summary>
    public bool IsBattleWait()
    {
        bool t = true;
        return battleWaitCommand || (dbgBattleWaitCommand == t);
    }
    //--------------------------------------------------
    // プロパティ
    //--------------------------------------------------
    /// <summary>
    /// パーティ番号.
    /// </summary>
    public int	partyNum	{ get; protected set; }
    
    /// <summary>
    /// サーバ問い合わせ中かどうかのフラグ
    /// </summary>
    public bool	isRequest	{ get; protected set; }
    
    /// <summary>
    /// 実行中かどうかのフラグ
    /// </summary>
    public bool	isProgress	{ get; protected set; }
    
    /// <summary>
    /// ミッションかどうかのフラグ
    /// </summary>
    public bool isMission	{ get; protected set; }
    
    /// <summary>
    /// 実行中かどうか
    /// </summary>
    public bool HasStarted()
    {
        // Becomes true only once CoroutineUpdate begins and nothing in this class resets it.
        return m_hasStarted;
    }
    
    /// <summary>
    /// 総時間
    /// </summary>
    public TimeSpan timeTotal	{ get; protected set; }
    /// <summary>
    /// 想定時間
    /// ログを積み重ねることにより算出
    /// </summary>
    public TimeSpan logspanTotal{ get; protected set; }

    /// <summary>
    /// ダンジョンの情報
    /// </summary>
    public entityDungeon dungeonInfo	{ get; protected set; }
    /// <summary>
    /// Stored by Setup and written into the resume data as missionId.
    /// </summary>
    public string		 dungeonName	{ get; protected set; }

    /// <summary>
    /// RenderTextureを返す
    /// ない可能性のほうが高い
    /// </summary>
    public RenderTexture texture
    {
        // May be null, since nothing here creates the texture.
        get { return m_texture; }
    }

    //--------------------------------------------------
    // イベント
    //--------------------------------------------------
    private void OnApplicationPause(bool suspend)
    {
        // Unity calls this when the app goes to the background (true) or comes back (false). The
        // manager's suspend flag gates all handling.
        if (!SingletonMonoBehaviour<SubPartyMng>.instance.m_isEnableSuspendPause)
        {
            return;
        }
        // Only the suspend side acts; returning to the app leaves the battle paused.
        if (suspend)
        {
            // Pauses only when no movie is playing, touch-pause is allowed for the party, and the
            // pause menu is not locked.
            if (!euiSceneMng.instance.IsPlayingMovie() && Earth.BattleUI.Switch.GetTouchEnablePause(1) && !Earth.BattleUI.PauseMenu.DontOpen)
            {
                Earth.BattleUI.Switch.Pause((int)partyNum, true);
            }
        }
    }

    //--------------------------------------------------
    // 関数.
    //--------------------------------------------------   
    /// <summary>
    /// パーティ内効果の初期化.
    /// </summary>
    private void InitPartyInvoke()
    {
        // Sets every entry to 1.0 first; the two luck entries are then reset below.
        for (var i=0; i<partyInvoke.Length; i++)
        {
            partyInvoke[i] = 1.0f;
        }
        // Rate effects start at 1.0 because they are used as multipliers. The luck entries start
        // at 0 because they only ever have values added to them.
        partyInvoke[(int)ePartyInvoke.LuckRate] = 0f;
        partyInvoke[(int)ePartyInvoke.LuckAdd] = 0f;
    }

    /// <summary>
    /// パーティ内効果の取得.
    /// </summary>
    public float GetPartyInvoke(ePartyInvoke kind)
    {
        // Any kind at Num or above reads as 0.
        if(kind >= ePartyInvoke.Num) return 0f;
        return partyInvoke[(int)kind];
    }

    /// <summary>
    /// パーティ内効果の加算.
    /// </summary>
    private void AddPartyInvoke(ePartyInvoke kind, float val)
    {
        if(kind >= ePartyInvoke.Num) return;
        // Additive effects such as ExpRate and GoldRate use this from the cooking setup;
        // out-of-range kinds change nothing.
        partyInvoke[(int)kind] += val;
    }

    /// <summary>
    /// パーティ内効果の乗算.
    /// </summary>
    private void MulPartyInvoke(ePartyInvoke kind, float val)
    {
        if(kind >= ePartyInvoke.Num) return;
        // Multiplicative effects such as RareMonsterRate use this; out-of-range kinds change
        // nothing.
        partyInvoke[(int)kind] *= val;
    }

    /// <summary>
    /// Unity calls Start once before the first Update. CoroutineInit calls InitPartyInvoke again at
    /// every mission start, so cooking effects never build on a previous mission's values.
    /// </summary>
    private void Start()
    {
        InitPartyInvoke();
    }

    //--------------------------------------------------
    // 初期化.
    //--------------------------------------------------
    /// <summary>
    /// 逃走可能か
    /// </summary>
    public bool CanEscape()
    {
        // Reports canEscapeBattle as it stands; nothing in this class changes it after
        // construction.
        return canEscapeBattle;
    }

    /// <summary>
    /// ダンジョンのBGM取得.
    /// </summary>
    public string GetDungeonBGM()
    {
        // Returns an empty string when no dungeon is set, so callers can test with IsNullOrEmpty.
        if (dungeonInfo != null)
        {
            return dungeonInfo.bgmMission;
        }
        return string.Empty;
    }

    /// <summary>
    /// バトルインデックスだけを計算する
    /// </summary>
    public int GetBattleIndex(int sceneIndex)
    {
        // Counts battle scenes from index 0 up to and including sceneIndex. Example: kinds Event,
        // Battle, Treasure, Battle give 1 for sceneIndex 2 and 2 for sceneIndex 3.
        int battleIndex = 0;
        for (int i = 0; i < m_scenes.Count && i <= sceneIndex; i++)
        {
            if (m_scenes[i].kind == SubScene.eKind.Battle)
            {
                battleIndex++;
            }
        }
        return battleIndex;
    }

    /// <summary>
    /// スキルオーブ登録
    /// </summary>
    public void AddSkillOrderOrb(infoSkillOrb orbInfo, eBATTLE_INDEX userIndex, eBATTLE_INDEX targetIndex)
    {
        // Skill-orb button entry; a null orb queues nothing.
        if (orbInfo != null)
        {
            AddSkillOrderBase(orbInfo, orbInfo.skillId, orbInfo.level, userIndex, targetIndex);
        }
    }


    /// <summary>
    /// スキルオーブ登録
    /// </summary>
    public void AddSkillOrderLevel(string skill, int skillLv, eBATTLE_INDEX userIndex, eBATTLE_INDEX targetIndex)
    {
        // Item button entry; passes no orb, so AddSkillOrderBase sends item uses through the
        // non-orb paths in multiplayer.
        AddSkillOrderBase(null, skill, skillLv, userIndex, targetIndex);
    }

    /// <summary>
    /// スキルオーブ登録
    /// </summary>
    public int AddSkillOrder(string skill, eBATTLE_INDEX userIndex, eBATTLE_INDEX targetIndex)
    {
        // Enemy special skill entry, always at level 1; returns the result of AddSkillOrderBase so
        // the caller can tell whether a wait effect started.
        int type = AddSkillOrderBase(null, skill, 1, userIndex, targetIndex);
        return type;
    }
    
    /// <summary>
    /// スキルオーブ登録
    /// </summary>
    public int AddSkillOrderBase(infoSkillOrb orbId, string skill, int level, eBATTLE_INDEX userIndex, eBATTLE_INDEX targetIndex, bool isReceive = false)
    {
        // Battle indices are zero-based, while SkillOrder.order and SubChara.order are one-based.
        // -1 is passed through unchanged to mean "no user" or "no target".
        int userOrder = (userIndex == (eBATTLE_INDEX)(-1)) ? -1 : (int)userIndex + 1;
        int targetOrder = (targetIndex== (eBATTLE_INDEX)(-1)) ? -1 : (int)targetIndex + 1;
        string effect = string.Empty;
        // Member count used by the wait-effect loop in the single-play path.
        int count = m_members.Count;

        // In multiplayer, orders that this client starts are only sent to the connection and are
        // not queued locally, so the method always returns -1 here. Received orders (isReceive)
        // skip this and fall through to the local queue below.
        if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti() && !isReceive)
        {
            // Orb use: the orb's identity, level, actor and target are copied into the shared
            // sendData and sent, with the skill name cleared.
            if (orbId != null)
            {
                SingletonMonoBehaviour<SubPartyMng>.instance.connect.sendData.orbId = orbId.uniqueId;
                SingletonMonoBehaviour<SubPartyMng>.instance.connect.sendData.orbCate = orbId.uniqueCategory;
                SingletonMonoBehaviour<SubPartyMng>.instance.connect.sendData.level = level;
                SingletonMonoBehaviour<SubPartyMng>.instance.connect.sendData.skill = string.Empty;
                SingletonMonoBehaviour<SubPartyMng>.instance.connect.sendData.actor = userIndex;
                SingletonMonoBehaviour<SubPartyMng>.instance.connect.sendData.target = targetIndex;
                SingletonMonoBehaviour<SubPartyMng>.instance.connect.MultiSendUseOrb(SingletonMonoBehaviour<SubPartyMng>.instance.connect.sendData);

                userOrder = (userIndex == (eBATTLE_INDEX)(-1)) ? -1 : (int)userIndex + 1;
                effect = string.Empty;
                // The wait effect is shown locally right away over the user's HP bar. Only a
                // member with no effect yet gets one, so repeated orders keep a single effect.
                entityTriggerSkill ets = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(skill);
                if (ets != null)
                {
                    effect = ets.GetWaitEffectName();
                    if (!string.IsNullOrEmpty(effect))
                    {
                        count = m_members.Count;
                        for (int i = 0; i < count; i++)
                        {
                            SubChara chara = m_members[i];
                            // userOrder is one-based like chara.order, so it matches the member
                            // that pressed the orb.
                            if (chara != null && chara.order == userOrder && chara.skillOrderEffect.Count <= 0)
                            {
                                ParticleController pc = effectManager.PlayEffect(effect, chara.m_TransList[(int)SubChara.eTransList.HPBAR].position);
                                chara.skillOrderEffect.Add(pc);
                                break;
                            }
                        }
                    }
                }
            }
            else if ((int)userIndex >= (int)eBATTLE_INDEX.ENEMY_1)
            {
                // Enemy skill uses are sent only by the parent client; other clients do nothing
                // for enemies here.
                if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsParent())
                {
                    // The enemy must exist, have a work object, be alive and have overKillHp above
                    // 0 before its skill is sent.
                    SubChara sc = GetSubCharaFromBattleID(userIndex);
                    if (sc != null)
                    {
                        if (sc.GetWorkObject() != null)
                        {
                            if (!sc.GetWorkObject().IsDead())
                            {
                                //ヒット発生中は使用しない
                                if (sc.GetWorkObject().overKillHp > 0)
                                {
                                    SingletonMonoBehaviour<SubPartyMng>.instance.connect.MultiSendUseSkill(userIndex, skill, level, targetIndex);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Non-orb use by a party member. The parent validates and sends directly, while a
                // child sends the skill name as an orb message for the parent to handle.
                if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsParent())
                {
                    // Item skills are checked for a valid target before sending. On failure the
                    // item is given back in the UI and -1 is returned, so nothing is reserved.
                    if (dbTriggerSkill.isItemSkill(skill))
                    {
                        //使用判定
                        if (SubBattle.CanItemTarget(this, skill, targetIndex))
                        {
                            SingletonMonoBehaviour<SubPartyMng>.instance.connect.MultiSendUseSkill(userIndex, skill, level, targetIndex);
                        }
                        else
                        {
                            //使用出来なかった
                            SubBattle.RestoreUIItemUse(partyNum, skill); //UI上で回復しておく
                            return -1;
                        }
                    }
                    else
                    {
                        SingletonMonoBehaviour<SubPartyMng>.instance.connect.MultiSendUseSkill(userIndex, skill, level, targetIndex);
                    }
                }
                else
                {
                    // Only skill, level, actor and target are overwritten; the orb fields keep
                    // whatever sendData last held.
                    SingletonMonoBehaviour<SubPartyMng>.instance.connect.sendData.skill = skill;
                    SingletonMonoBehaviour<SubPartyMng>.instance.connect.sendData.level = level;
                    SingletonMonoBehaviour<SubPartyMng>.instance.connect.sendData.actor = userIndex;
                    SingletonMonoBehaviour<SubPartyMng>.instance.connect.sendData.target = targetIndex;
                    SingletonMonoBehaviour<SubPartyMng>.instance.connect.MultiSendUseOrb(SingletonMonoBehaviour<SubPartyMng>.instance.connect.sendData);
                }

                // Reserves the item use on the upcoming battle scene. sceneIndex here is the
                // current scene's index, which GetNextScene returns as-is.
                SubScene scene = GetNextScene(sceneIndex);
                SubBattle battle = scene as SubBattle;
                if(battle != null)
                {
                    battle.ReserveItemUseMulti(userIndex, skill);
                }
            }

            //invoke返し
            return -1;
        }

        //シングルの場合
        entityTriggerSkill e = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(skill);
        // An unknown skill id queues nothing and returns -1.
        if (e == null)
        {
            return -1;
        }

        // 事前エントリ
        string entryName = e.GetHitEffectName(0);
        // Preloads the skill's first hit effect through the effect manager so it is ready before
        // the order fires.
        if (entryName != string.Empty)
        {
            effectManager.Load(entryName, 20);
        }

        // スキルオーブリスト.
        SkillOrder order = new SkillOrder();
        // Stored one-based, or -1 when no user was given.
        order.order = userOrder;
        order.skill = skill;
        order.level = level;
        order.use = false;
        // Item skills are marked instant, which also decides their queue position below.
        order.instancy = dbTriggerSkill.isItemSkill(skill);
        order.count = 0.0f;
        order.orbId = orbId;
        if (targetOrder != -1)
        {
            order.targetOrder = targetOrder;
        } 
        else
        {
            order.targetOrder = -1;
        }
        // Item skills jump to the front of the queue so they run before orb skills that were
        // queued earlier.
        if (order.instancy)
        {
            skillOrderList.Insert(0, order);
        }
        else
        {
            skillOrderList.Add(order);
        }

        effect = e.GetWaitEffectName();
        // Result: 1 when a wait effect was started, or in multiplayer when one already existed; -1
        // when the user is not found, already shows an effect in single play, or is dead. The
        // order is already queued in every case.
        int retNum = -1;
        // キャラエフェクト.
        for (int i=0; i<count; i++)
        {
            // The first member whose order equals userOrder decides the result; the loop stops
            // there.
            SubChara chara = m_members[i];
            if (chara != null && chara.order == userOrder)
            {
                if (chara.skillOrderEffect.Count <= 0)
                {
                    ParticleController pc = effectManager.PlayEffect(effect, chara.m_TransList[(int)SubChara.eTransList.HPBAR].position);
                    chara.skillOrderEffect.Add(pc);
                    retNum = 1;
                }
                else
                {
                    // In multiplayer an existing wait effect still counts as success, so received
                    // orders for a member who already waits report 1.
                    if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
                    {
                        retNum = 1;
                    }
                }

                // Checked after the effect step, so a dead user can still get a wait effect but
                // always yields -1.
                if (chara.IsDead())
                {
                    retNum = -1;
                }

                break;
            }
        }
        return retNum;
    }

    /// <summary>
    /// スキルオーブの時間経過
    /// </summary>
    public void CountupSkillOrder(float dt)
    {
        // Adds the frame delta to every queued order, so count is time since the order was queued.
        for (int i=0; i<skillOrderList.Count; i++)
        {
            skillOrderList[i].count += dt;
        }
    }

    /// <summary>
    /// スキルオーブの使用
    /// </summary>
    public void UseSkillOrder(int n)
    {
        // n is a position in skillOrderList; List.RemoveAt throws for an index out of range.
        skillOrderList.RemoveAt(n);
    }

    /// <summary>
    /// スキルオーブキャンセル.
    /// </summary>
    public void CancelSkillOrder(SubChara chara)
    {
        // Filled only if the battle UI has a character entry for this member.
        euiBattleChara euibc = null;
        // Loops backwards so RemoveAt does not skip entries. order is one-based, so 1 is
        // subtracted before comparing with the zero-based chara.index.
        for (int i=skillOrderList.Count-1; i>=0; i--)
        {
            if (skillOrderList[i].order - 1 == (int)chara.index)
            {
                chara.skillOrderEffect.Clear();
                skillOrderList.RemoveAt(i);
            }
        }
        // In multiplayer the member's effect list is cleared even when no local order matched,
        // because orders this client sends are not queued here.
        if (SingletonMonoBehaviour<SubPartyMng>.instance.IsMulti())
        {
            chara.skillOrderEffect.Clear();
        }
        // Lets the member's battle UI undo its own skill-pressed state.
        if (Earth.BattleUI.Chara.Get((int)partyNum, chara.index, out euibc))
        {
            euibc.OnCancelSkill();
        }
    }

    /// <summary>
    /// キャラごとに紐づいたスキルオーブのエフェクトをクリア.
    /// </summary>
    public void ClearSkillOrder()
    {
        // Empties the whole queue and every member's effect list; members that are null are
        // skipped.
        skillOrderList.Clear();
        if(m_members != null)
        {
            int n = m_members.Count;
            for (int i = 0; i < n; i++)
            {
                SubChara chara = m_members[i];
                if(chara != null)
                {
                    chara.skillOrderEffect.Clear();
                }
            }
        }
    }

    /// <summary>
    /// 共通化用の
    /// マルチ用コールバック関数連絡通信
    /// </summary>
    public void MultiMoveOrbCB(int actor, long orbId)
    {
        // Set as the connection's move-orb callback in CoroutineInit. actor is a battle index, and
        // the UI character is asked to move the button for that orb.
        euiBattleChara chara;
        Earth.BattleUI.Chara.Get(partyNum, (eBATTLE_INDEX)actor, out chara, true);
        chara.RequestMoveSkillButton(orbId);
    }

    /// <summary>
    /// Registered for the centre skill button. Only this client's own characters broadcast the move
    /// and their current gauges.
    /// </summary>
    public void MoveOrbCb(infoSkillOrb skillOrbId, eBATTLE_INDEX userIndex)
    {
        //マルチの場合
        if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMyChara(userIndex))
        {
            // The gauge is sent right after the move so other clients see the same charge on the
            // moved button.
            SingletonMonoBehaviour<SubPartyMng>.instance.connect.MultiSendMoveOrb((int)userIndex, skillOrbId.uniqueId);
            MultiSendOrbGauge(userIndex);
        }
        // Called for every move, whether or not the character belongs to this client.
        updateSkillSet();
    }

    /// <summary>
    /// Battle indices 0 to 3 are party members; higher ones are enemies.
    /// </summary>
    public void MultiSendOrbGauge(eBATTLE_INDEX idx)
    {
        euiBattleChara chara = null;
        euiBattleSkillButton[] skills = null;
        string send = string.Empty;
        //キャラ
        if ((int)idx <= 3)
        {
            // Builds a comma list of charged times in button order. Example: three buttons with
            // 1.5, an empty slot and 2 send "1.5,,2", keeping positions aligned for
            // MultiOrbGaugeCB.
            if (Earth.BattleUI.Chara.Get((int)partyNum, idx, out chara, true))
            {
                skills = chara.GetSkillButtons();
                for (int i = 0; i < skills.Length; i++)
                {
                    // The comma goes before every entry after the first, including empty slots, so
                    // the field count always equals the button count.
                    if (i > 0)
                    {
                        send += ",";
                    }
                    // Empty skill slots add nothing between their commas.
                    if (!string.IsNullOrEmpty(skills[i].skillId))
                    {
                        send += skills[i].chargedTime.ToString();
                    }
                }
            }
        }
        //エネミー
        else
        {
            // Enemies send one value, because one gauge covers both of their skills.
            send = Earth.BattleUI.EnemyStatusUI.GetSkillGaugeChargedTime(partyNum, idx).ToString();
        }

        //データ送信
        SingletonMonoBehaviour<SubPartyMng>.instance.connect.SendOrbGauge((int)idx, send);
    }

    /// <summary>
    /// Receiver for strings built by MultiSendOrbGauge on another client; registered in
    /// CoroutineInit.
    /// </summary>
    public void MultiOrbGaugeCB(int actor, string gaugeList)
    {
        euiBattleChara chara = null;
        euiBattleSkillButton[] skills = null;
        //受け取りデータを成形
        string[] gauge = gaugeList.Split(new char[] { ',' });
        //キャラ
        if (actor <= 3)
        {
            // Fields map to buttons by position. Extra fields beyond the button count and fields
            // for empty buttons are ignored.
            if (Earth.BattleUI.Chara.Get((int)partyNum, (eBATTLE_INDEX)actor, out chara, true))
            {
                skills = chara.GetSkillButtons();
                float recast;
                for (int i = 0; i < gauge.Length; i++)
                {
                    if (skills != null)
                    {
                        if (i < skills.Length)
                        {
                            if (!string.IsNullOrEmpty(skills[i].skillId))
                            {
                                // float.TryParse leaves recast at 0 when the field is empty or
                                // invalid, so that button is set to no charge.
                                float.TryParse(gauge[i], out recast);
                                // Applies the remote charge directly, then the recast display is
                                // refreshed for the whole character.
                                skills[i].SetRealTimeDirect(recast);
                                //スキルリキャストの更新
                                chara.ChangeSkillRecastAll(0f, 0f);
                            }
                        }
                    }
                }
            }
        }
        //エネミー
        else
        {
            // Only the first field is used for an enemy, matching the single value the sender
            // writes.
            if (gauge.Length > 0)
            {
                float recast = 0f;
                float.TryParse(gauge[0], out recast);//スキル１スキ２は共通化
                Earth.BattleUI.EnemyStatusUI.SetSkillGaugeChargedTime(partyNum, (eBATTLE_INDEX)actor, recast);
            }
        }
    }

    /// <summary>
    /// 強制的にステータスを付加する.
    /// </summary>
    public void ForceAddStatusChange(int party, int order, string id, int add = 1)
    {
        // Only queues an entry in addStatusList; no status is applied here.
        AddStatusData asd = new AddStatusData();
        asd.id = id;
        asd.order = order;
        asd.addCount = add;
        addStatusList.Add(asd);
    }

    /// <summary>
    /// モデルの削除
    /// </summary>
    public void Clear()
    {
        // Stops the unit loader and main loop first, so neither touches members or scenes while
        // they are cleared.
        unitLoader = null;

        // StopCoroutineUpdate also nulls m_coroutine, so IsRunningUpdate reports false afterward.
        StopCoroutineUpdate();

        Earth.BattleUI.Window.Close(partyNum);
        // Reset after the window close, which still needs the old number.
        partyNum = -1;
        if (m_members != null)
        {
            foreach (SubChara chara in m_members)
            {
                // Each member clears itself before the list is emptied and dropped.
                chara.Clear();
            }
            m_members.Clear();
            m_members = null;
        }
        if (m_corBGScroll != null)
        {
            StopCoroutine(m_corBGScroll);
            m_corBGScroll = null;
        }
        if (m_bg != null)
        {
            m_bg.Clear();
            m_bg = null;
        }
        if (m_scenes != null)
        {
            foreach (SubScene scene in m_scenes)
            {
                scene.Clear();
            }
            m_scenes.Clear();
            m_scenes = null;
        }
        m_layer = 0;
        if (m_layerRoot != null)
        {
            // Destroying the root GameObject also destroys every object parented under it, such as
            // models placed by SetupModel.
            Destroy(m_layerRoot.gameObject);
        }
        if (m_walkCamera != null)
        {
            // The camera is detached from the texture before the texture is destroyed.
            m_walkCamera.camera.targetTexture = null;
        }
        if (m_texture != null)
        {
            // Object.Destroy takes effect at the end of the frame; the field keeps its reference.
            Destroy(m_texture);
        }

        // Releases every effect the manager holds for this party.
        if (effectManager != null)
        {
            effectManager.ReleaseAll();
        }
    }

    /// <summary>
    /// セットアップ
    /// </summary>
    public void Setup(int partyNum, entityDungeon dungeonInfo = null, string dungeonName = null)
    {
        // Entry point for a party. It stores the party number and dungeon, clears any pending
        // request flag, and starts the setup coroutine.
        this.partyNum = partyNum;
        this.dungeonInfo = dungeonInfo;
        this.dungeonName = dungeonName;
        isRequest = false;
        // Setup runs across frames; callers cannot assume the window exists when Setup returns.
        StartCoroutine(CoroutineSetup());
    }

    /// <summary>
    /// セットアップ
    /// </summary>
    protected virtual IEnumerator CoroutineSetup()
    {
        // Sends the progress query and polls isRequest, which cbIsProgress clears when the answer
        // arrives.
        RequestIsProgress();
        // If the reply never comes, this loop waits indefinitely.
        while (isRequest)
        {
            yield return new WaitForEndOfFrame();
        }

        // isProgress now holds the server's answer from cbIsProgress.
        if (isProgress)
        {
            // Creating the window before the NGUI manager has finished initialising would use UI
            // that is not ready.
            while (!nguiMng.instance.isInit)
            {
                yield return new WaitForEndOfFrame();
            }

            // Window first, then the progress data request, whose callbacks create UI on top of
            // it.
            CreateWindow();
            RequestProgressData();
        }
        else
        {
            // A party that is not in progress removes itself from the manager.
            SingletonMonoBehaviour<SubPartyMng>.instance.Delete(partyNum);
        }
    }

    /// <summary>
    /// エフェクト再生
    /// </summary>
    public ParticleController PlayEffect(string id, Vector3 pos, float size = 1, Transform target = null)
    {
        // An empty or null id plays nothing and returns null.
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }

        // Forwards size and optional target transform unchanged to the effect manager.
        return effectManager.PlayEffect(id, pos, size, target);
    }

    /// <summary>
    /// ウィンドウが生成されているか否か
    /// </summary>
    public bool IsWindow()
    {
        // The window counts as created once the render texture exists.
        return (m_texture) ? true : false;
    }

    /// <summary>
    /// パーティ用ウィンドウ等を生成
    /// </summary>
    public bool CreateWindow()
    {
        // Returns false when a window already exists, so repeated calls do not build a second
        // layer root.
        if (IsWindow())
        {
            return false;
        }
        //シーンスポアのレイヤーを取得
        Transform parent = this.transform;
        //パーティ固有のレイヤー
        //プログラムからレイヤーを作る場合は現状Stage以降のレイヤー名でないと
        //NullReferenceExceptionが出るのでその対処
        //つまり、LayerがUserLayer1で10の場合（０から始める）

        //オリジナルのパーティ番号のレイヤー
        string	layerName = "sub" + partyNum + "_scene";
        // The layer name depends on the party number. Example: party 1 looks up "sub1_scene".
        m_layer = LayerMask.NameToLayer(layerName);
        
        // NameToLayer returns -1 when no layer has this name, so the party is closed instead of
        // creating objects on an invalid layer.
        if (m_layer == -1)
        {
            Close("Layer (" + layerName + ") is none.");
            return false;
        }

        // The root carries the party layer so objects parented here can share it.
        m_layerRoot = new GameObject(layerName).transform;
        m_layerRoot.parent = parent;
        m_layerRoot.gameObject.layer = m_layer;
        
        // The shared mission camera from the UI camera manager is reused rather than a new camera
        // being made.
        Camera c = uiCameraMng.instance.GetMissionCamera();

        m_camera = c.transform;
        // Field missions use two fades, one on the mission camera and one on the main camera;
        // other missions use only the mission camera's.
        if (EarthViewSwitch.instance.isMissionTypeField)
        {
            m_fadeDungeon = c.GetComponent<BattleEncountEffect>();
            m_fadeDungeon.Reset();
            m_fade = StaticComponentMng.instance.mainCamera.GetComponent<BattleEncountEffect>();
            m_fade.Reset();
        }
        else
        {
            m_fade = c.GetComponent<BattleEncountEffect>();
            m_fade.Reset();
        }

		// The spot effect is expected on the camera's first child.
		m_spot = m_camera.GetChild(0).GetComponent<SpotEffect>();
        // Camera control is optional; every later use of m_camScript is null-checked except in the
        // battle and camera-effect paths.
        m_camScript = m_camera.GetComponent<SubCamera>();
        if (m_camScript != null)
        {
            m_camScript.StartUpdate();
            m_camScript.SetParameter(SingletonMonoBehaviour<SubPartyMng>.instance.fixedTime, SingletonMonoBehaviour<SubPartyMng>.instance.lightScale, m_camera);
            m_camScript.SetPosType(ePosType.ForMiddle, true);
        }

        // The component is added only when missing. If it already exists, effectManager is not
        // reassigned here and keeps its previous value.
        if (this.gameObject.GetComponent<SubEffectManager>() == null)
        {
            effectManager = this.gameObject.AddComponent<SubEffectManager>();
        }
        // Init runs on every successful window creation.
        effectManager.Init();

        // Turns the mission camera off; later steps are left to switch it back on when needed.
        c.camera.enabled = false;

        return true;
    }

    /// <summary>
    /// 終了する
    /// </summary>
    protected YieldInstruction Close(string errMsg = null)
    {
        // Releases effects and the camera effect component before removing the party from the
        // manager.
        if (effectManager != null)
        {
            effectManager.ReleaseAll();
        }
        if (subCamDirect != null)
        {
            subCamDirect.Release();
            Destroy(subCamDirect);
        }

        // Removes this party from the manager by its number, so partyNum must still be valid here.
        SingletonMonoBehaviour<SubPartyMng>.instance.Delete(partyNum);

        //キャンセルから終了した場合はキャラの位置を動かさない
        if (!SingletonMonoBehaviour<SubPartyMng>.instance.m_isForceEnd)
        {
            //ミッション終了後に動かす
            entityParty typeUser = SingletonMonoBehaviour<dbParty>.instance.GetUser(1);
            if (typeUser != null)
            {
                // Arrival talk runs only outside dungeon sessions.
                SessionData_Mission session = SingletonMonoBehaviour<svProgressMng>.instance.sessionData;
                if (!session.isDungeon)
                {
                    // Runs the object-arrival script for the user party's base object.
                    TestData.QuestTalk(typeUser.baseObjid, LuaMng.eReservedFunction.Object_Arrival, true);
                }
            }
        }

        // Battle manager state is cleared as the last teardown step.
        SingletonMonoBehaviour<svBattleMng>.instance.Clear();

        // Returns a frame wait so coroutines can yield on Close and resume after the frame ends.
        return new WaitForEndOfFrame();
    }

    /// <summary>
    /// パーティメンバを取得
    /// </summary>
    public SubChara GetMember(int pos)
    {
        // pos is the one-based member order, not a list position; returns null when no member has
        // it.
        if (m_members != null)
        {
            foreach (SubChara chara in m_members)
            {
                if (chara.order == pos)
                {
                    return chara;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// パーティメンバ数を取得
    /// </summary>
    public int GetMemberCount()
    {
        // Returns 0 when the member list has not been created or was cleared.
        return (m_members != null) ? m_members.Count : 0;
    }

    /// <summary>
    /// 生存しているパーティメンバ数を取得
    /// </summary>
    public int GetAliveMemberCount()
    {
        // Counts members whose IsDead is false.
        int count = 0;
        for (int i = 0; i < m_members.Count; i++)
        {
            if (!m_members[i].IsDead())
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// 生存している敵パーティ数を取得
    /// </summary>
    public int GetAliveEnemyCount()
    {
        // Null enemy slots are skipped and not counted.
        int count = 0;
        for (int i = 0; i < m_enemies.Count; i++)
        {
            if (m_enemies[i] != null && !m_enemies[i].IsDead())
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// indexの順番にパーティメンバを取得
    /// </summary>
    public SubChara GetMemberFromIndex(int n)
    {
        // n is a list position from 0, unlike GetMember's one-based order.
        if (m_members == null || n >= m_members.Count)
        {
            return null;
        }
        return m_members[n];
    }

    /// <summary>
    /// indexの順番に敵パーティを取得
    /// </summary>
    public SubChara GetEnemyFromIndex(int n)
    {
        if (m_enemies == null || n >= m_enemies.Count)
        {
            return null;
        }
        return m_enemies[n];
    }

    /// <summary>
    /// バトルIDからキャラクターを取得
    /// </summary>
    public SubChara GetSubCharaFromBattleID(eBATTLE_INDEX bid)
    {
        // Negative ids return null.
        int n = 0;

        if (bid < 0)
        {
            return null;
        }
        // Example: id 5 is an enemy and maps to m_enemies[1]; id 2 maps to m_members[2].
        n = (int)bid;

        // Battle ids 0..3 are party members. Ids from 4 upward are enemies, at enemy list position
        // id - 4.
        if (n < 4)
        {
            if (m_members == null)
            {
                return null;
            }
            if (n < m_members.Count)
            {
                return m_members[n];
            }
        }
        else
        {
            if (m_enemies == null)
            {
                return null;
            }
            n -= 4;
            if (n < m_enemies.Count)
            {
                return m_enemies[n];
            }
        }
        return null;
    }

    /// <summary>
    /// パーティメンバとかのセットアップ
    /// </summary>
    public void PreLoadSubParty(int in_partyNum)
    {
        // Creates the window if needed, then one SubChara per member slot that has database data,
        // so empty slots create nothing.
        partyNum = in_partyNum;
        CreateWindow();
        // Slots run from 1 to PARTY_MEMBER_MAX inclusive.
        for (int i = 1; i <= GAMEDEFINE.PARTY_MEMBER_MAX; i++)
        {
            entityMember entity = SingletonMonoBehaviour<dbMember>.instance.GetMember(partyNum, i);
            if (entity == null)
            {
                continue;
            }
            // Slot 1 maps to FRIENDS_1, slot 2 to the next index, and so on.
            eBATTLE_INDEX index = eBATTLE_INDEX.FRIENDS_1 + (i - 1);
            // Object name joins party and slot. Example: party 1, slot 2 gives "avatar12".
            string name = "avatar" + partyNum.ToString() + i.ToString();
            SubChara chara = new SubChara(SubModel.eType.PartyMember, name, m_layerRoot, index, 1);
            SetMember(chara);
        }
        unitLoader = null;
        // Loading runs on later frames from Update: AllUnitLoad once, which swaps itself for
        // AllUnitLoadWait.
        unitLoader += this.AllUnitLoad;
    }

    /// <summary>
    /// 背景のセットアップ
    /// </summary>
    public void PreLoadBG(entityDungeon entity, bool isMission)
    {
        // The background is rebuilt only when the dungeon changes or no background exists.
        if (entity != dungeonInfo || m_bg == null)
        {
            // Any old background is cleared before the new one is built.
            if (m_bg != null)
            {
                m_bg.Clear();
                m_bg = null;
            }
            m_bg = new SubPartyBG();

            // dungeonInfo is replaced by the given entity whenever this branch runs, including
            // with null.
            dungeonInfo = entity;
            m_bg.Setup(dungeonInfo, isMission, m_layer, m_layerRoot);

            // Loading and creation finish in CoroutinePreLoadBG, which also sets m_isDungeonSetup.
            StartCoroutine(CoroutinePreLoadBG());
        }
    }

    /// <summary>
    /// 背景のセットアップ
    /// </summary>
    public void PreLoadChangeBG(string bgID, bool isMission)
    {
        // Always rebuilds from a background id and leaves dungeonInfo unchanged.
        if (m_bg != null)
        {
            m_bg.Clear();
            m_bg = null;
        }
        
        m_bg = new SubPartyBG();

        // Uses the current layer and root, so CreateWindow must have run first.
        m_bg.Setup(bgID, isMission, m_layer, m_layerRoot);

        StartCoroutine(CoroutinePreLoadBG());
    }

    /// <summary>
    /// メンバーのプリロード
    /// </summary>
    protected IEnumerator CoroutinePreLoadBG()
    {
        // Starts the load, then polls once per frame until the background reports it is loaded.
        m_bg.Load();

        while (!m_bg.IsLoaded())
        {
            yield return new WaitForEndOfFrame();
        }

        // Creation waits until loading ends.
        m_bg.Create();

        // Starts scrolling only if no scroll coroutine exists yet.
        StartBGUpdate();

        // CoroutineInit waits for this flag before it checks the members.
        m_isDungeonSetup = true;
    }

    /// <summary>
    /// メンバーを登録
    /// </summary>
    public void SetMember(SubChara chara)
    {
        // A null chara is ignored.
        if (chara != null)
        {
            if (m_members == null)
            {
                m_members = new List<SubChara>();
            }
            // Members are keyed by order. A second chara with the same order is merged into the
            // existing one and is not added.
            SubChara find = GetMember(chara.order);
            if (find != null)
            {
                // The incoming object is not kept; only its parameters are copied.
                find.CopyParam(chara);
            }
            else
            {
                m_members.Add(chara);
            }
        }
    }

    /// <summary>
    /// 場面を取得
    /// </summary>
    public SubScene GetScene(TimeSpan time)
    {
        // Returns the first scene whose time equals the given time exactly.
        if (m_scenes != null)
        {
            foreach (SubScene scene in m_scenes)
            {
                // TimeSpan equality compares ticks, so only scenes at the very same tick match.
                if (scene.time == time)
                {
                    return scene;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// 場面を追加
    /// </summary>
    public void AddScene(SubScene scene, entityProgressDetails entity)
    {
        // Null scenes are ignored.
        if (scene == null)
        {
            return;
        }

        if (m_scenes == null)
        {
            m_scenes = new List<SubScene>();
        }
        // A scene whose time matches one already listed is dropped, so every scene time is unique.
        SubScene find = GetScene(scene.time);
        if (find == null)
        {
            // Only new scenes get a progress bar icon.
            m_scenes.Add(scene);

            // The icon sits at the scene's time as a 0 to 1 fraction of the total; field missions
            // show no progress bar icons.
            if (!EarthViewSwitch.instance.isMissionTypeField)
            {
                euiProgressBarIcon ui = SubPartyUI.AddIconUI(partyNum, CalcTimeScale(scene.time), scene.kind, entity);
                scene.OnEntrySetValue(partyNum, ui);
            }
        }
    }

    /// <summary>
    /// シーンのソート
    /// </summary>
    private void SortScenes()
    {
        if (m_scenes != null)
        {
            // Scenes are sorted by time because the main loop plays them in list order.
            m_scenes.Sort((a, b) => a.time.CompareTo(b.time));
        }
    }

    /// <summary>
    /// モデルを生成
    /// </summary>
    public GameObject CreateModel(SubModel m)
    {
        // Builds the model on the party layer under the layer root with the party camera; a null
        // model returns null.
        return (m != null) ? m.CreateModel(m_layer, m_layerRoot, m_camera) : null;
    }

    /// <summary>
    /// モデルのセットアップ
    /// </summary>
    public void SetupModel(GameObject m)
    {
        // Puts an outside object on the party layer and under its root, so Clear destroys it with
        // the root.
        m.layer = m_layer;
        m.transform.parent = m_layerRoot;
    }

    /// <summary>
    /// 背景を動かす
    /// </summary>
    private void StartBGUpdate()
    {
        // Guarded by the field, so calling again while scrolling starts nothing.
        if (m_corBGScroll == null)
        {
            m_corBGScroll = CoroutineBGUpdate();
            StartCoroutine(m_corBGScroll);
        }
    }

    /// <summary>
    /// 背景を動かす
    /// </summary>
    protected IEnumerator CoroutineBGUpdate()
    {
        // Stops on its own once m_bg is cleared.
        while (true)
        {
            // Passes the current walking state every frame.
            if (m_bg != null)
            {
                m_bg.Update(isWalking);
            }
            else
            {
                yield break;
            }

            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Layerを返す
    /// </summary>
    public int GetLayer()
    {
        // 0 until CreateWindow finds the party's layer.
        return m_layer;
    }

    /// <summary>
    /// カメラを返す
    /// </summary>
    public Camera GetCamera()
    {
        if (m_camera != null)
        {
            // Returns null when no camera transform was set up.
            return m_camera.GetComponent<Camera>();
        }
        return null;
    }

    /// <summary>
    /// カメラの設定
    /// </summary>
    public void SetCameraPos(ePosType type)
    {
        if (m_camScript != null)
        {
            // Default smoothing: 0.75 for position, 0.8 for pitch, 0.5 for the last value.
            m_camScript.SetPosType(type, 0.75f, 0.8f, 0.5f);
        }
    }

    public void SetCameraPos(ePosType type, float posSmoothTime)
    {
        if (m_camScript != null)
        {
            // The pitch smoothing time is 16/15 of the position time. For example, 0.75 becomes
            // 0.8, the same as the default overload.
            m_camScript.SetPosType(type, posSmoothTime, posSmoothTime * 16f / 15f, 0.5f);
        }
    }
    public void SetCameraPos(ePosType type, float posSmoothTime, float pitchSmoothTime)
    {
        if (m_camScript != null)
        {
            // Caller chooses both times; the last value stays 0.5 like the other overloads.
            m_camScript.SetPosType(type, posSmoothTime, pitchSmoothTime, 0.5f);
        }
    }

    public void ChangeCameraType()
    {
        if (m_camScript != null)
        {
            m_camScript.ChangeCameraType();
        }
    }

    public ePosType GetCameraType()
    {
        // Falls back to ForSmall when no camera script exists.
        if (m_camScript != null)
        {
            return m_camScript.GetCameraType();
        }
        return ePosType.ForSmall;
    }

    //--------------------------------------------------
    // プロパティの設定.
    //--------------------------------------------------
    /// <summary>
    /// バトル準備ができた.
    /// </summary>
    public bool isEndSetup
    {
        // Setting this is just a flag; the setter does nothing else.
        get { return m_isEndSetup;	}
        set { m_isEndSetup = value; }
    }

    /// <summary>
    /// 歩いているかどうか.
    /// </summary>
    public bool isWalking
    {
        get { return m_isWalking; }
        set
        {
            // Animations and the camera change only when the walking state actually changes.
            if (m_isWalking != value)
            {
                m_isWalking = value;
                if (m_members != null)
                {
                    // Walking plays Walk, otherwise Idle, on every member that has an animator and
                    // finished setup.
                    SubModelAnimator.eTag anim = (m_isWalking) ? SubModelAnimator.eTag.Walk : SubModelAnimator.eTag.Idle;
                    foreach (SubChara chara in m_members)
                    {
                        // Members still loading are skipped; SetupUnit does not replay this
                        // animation when they finish.
                        if (chara.anim != null && chara.isEndSetup)
                        {
                            chara.PlayAnim(anim, true, false);
                        }
                    }
                }
                if(m_isWalking){
                    // Starting to walk pulls the camera to ForSmall over 2 seconds; stopping
                    // leaves the camera where it is.
                    SetCameraPos(ePosType.ForSmall, 2f);
                }
            }
        }
    }

    //--------------------------------------------------
    // コールバック.
    //--------------------------------------------------
    /// <summary>
    /// 前の処理が終わっていない
    /// </summary>
    protected bool IsRequestWithWarning()
    {
        // Reports whether a server request is still open; both request methods refuse to send
        // while it is true.
        return isRequest;
    }

    /// <summary>
    /// 実行中のBMPか否かをサーバに問い合わせ
    /// </summary>
    public void RequestIsProgress()
    {
        if (!IsRequestWithWarning())
        {
            // isRequest stays true until the callback runs. If the callback never comes, later
            // requests are refused.
            isRequest = true; //通信が切断されても戻ってこない

            // cbIsProgress is the completion callback.
            svProgressMng.paramRequestIsProgress request = new svProgressMng.paramRequestIsProgress(partyNum, this.cbIsProgress);
            SingletonMonoBehaviour<svProgressMng>.instance.RequestIsProgress(request);
        }
    }

    /// <summary>
    /// 実行中のBMPか否かをサーバに問い合わせ：完了
    /// </summary>
    protected void cbIsProgress(svProgressMng.paramRequestIsProgress request, bool comm, bool done)
    {
        // The comm argument is not checked; only done decides isProgress.
        isProgress = done;
        isRequest = false;
    }

    /// <summary>
    /// 破棄する為のデータをサーバにリクエストした。その終了通知
    /// </summary>
    protected void cbProgressDone(svProgressMng.paramRequestProgressDone request, bool comm, bool done)
    {
        // Same effect as cbIsProgress for the done request.
        isProgress = done;
        isRequest = false;
    }

    /// <summary>
    /// 進行状況（伝聞）を取得する
    /// </summary>
    protected virtual void RequestProgressData()
    {
        // Skipped while another request is open.
        if (!IsRequestWithWarning())
        {
            isRequest = true;
            // Three callbacks: header once, details once per log entry, end once after all
            // entries.
            svProgressMng.paramRequestProgressData request = new svProgressMng.paramRequestProgressData(partyNum,
                                                                                                         this.cbProgressDataHeader,
                                                                                                         this.cbProgressDataDetails,
                                                                                                         this.cbProgressDataEnd);
            SingletonMonoBehaviour<svProgressMng>.instance.RequestProgressData(request);
        }
    }

    /// <summary>
    /// 進行状況を取得 ヘッダが返ってきた
    /// </summary>
    protected void cbProgressDataHeader(svProgressMng.paramRequestProgressData request, bool comm, entityProgress entity)
    {
        // The request flag clears on the header, before the details arrive.
        isRequest = false;

        // The header is only taken before the main loop starts, so a late header cannot reset a
        // mission that is already running.
        if (!IsRunningUpdate())
        {
            timeTotal = entity.timetotal;
            // A progress entry with a dungeon id counts as a mission.
            isMission = (!string.IsNullOrEmpty(entity.dungeonid));
            CookingList = entity.baggageCooking;

            //フレンドリストを作っておく
            friend = new workObject[GAMEDEFINE.PARTY_MEMBER_MAX];
            for (int i = 0; i < GAMEDEFINE.PARTY_MEMBER_MAX; i++)
            {
                // Friend work data is built from party 1's member table, one slot per member
                // position.
                entityMember m = SingletonMonoBehaviour<dbMember>.instance.GetMember(1, (1 + i));
                if (m != null)
                {
                    // Each work object starts from the member's level, class points of its current
                    // class, HP, MP and the cooking list.
                    friend[i] = new workObject(eBATTLE_INDEX.FRIENDS_1 + i, m.userid, m.equipUniqueIdList, m.mLevel, m.classpoint[(int)m.classid], m.hp, m.mp, m.classid, CookingList);
                }
            }

            // Creates the party's window UI, then the progress bar for non-field missions.
            SubPartyUI.CreateWindowUI(partyNum, isMission);
            if (!EarthViewSwitch.instance.isMissionTypeField)
            {
                // Dungeon progress uses the bar image of the dungeon's background; other progress
                // uses a fixed default bar.
                if (!string.IsNullOrEmpty(entity.dungeonid))
                {
                    // Assumes the dungeon and its background exist in their databases.
                    entityDungeon dungeon = dbDungeon.instance.Get(entity.dungeonid, entity.dungeonindex);
                    entityBG bg = dbBG.instance.Get(dungeon.bg);
                    SubPartyUI.CreateProgressBar(partyNum, bg.uiBarFilename);
                }
                else
                {
                    // Default bar image for progress with no dungeon id.
                    SubPartyUI.CreateProgressBar(partyNum, "sub_bg00001");
                }
            }
            // Baggage UI is built from the same header entity.
            SubPartyUI.CreateBaggageItemUI(entity);
            // From here the UI buttons feed this party's skill order methods and the retire
            // handler.
            SubPartyUI.RegisterCallBackOnSkillOrbButton(partyNum, this.AddSkillOrderOrb);
            SubPartyUI.RegisterCallBackOnItemButton(partyNum, this.AddSkillOrderLevel);
            SubPartyUI.RegisterCallBackOnUseEnemySpecialSkill(partyNum, this.AddSkillOrder);
            SubPartyUI.RegisterCallBackOnRetire(partyNum, this.onPauseMenuAction);
        }
    }

    /// <summary>
    /// 進行状況を取得 内容が返ってきた
    /// </summary>
    protected void cbProgressDataDetails(svProgressMng.paramRequestProgressData request, bool comm, entityProgressDetails entity)
    {
        // Log types other than event, battle and treasure add no scene.
        switch (entity.type)
        {
            case (int)eLOG_TYPE.EVENT:
                {
                    // Event scenes take the event id; battle and treasure scenes take the log id.
                    SubEvent scene = new SubEvent(entity.timespan, entity.logspan, entity.eventid);
                    scene.Init(entity);
                    AddScene(scene, entity);
                } break;
            case (int)eLOG_TYPE.BATTLE:
                {
                    // The battle scene also records its event id before Init.
                    SubBattle scene = new SubBattle(entity.timespan, entity.logspan, entity.logid);
                    scene.SetEvent(entity.eventid);
                    scene.Init(entity);
                    AddScene(scene, entity);
                } break;
            case (int)eLOG_TYPE.TREASURE:
                {
                    // Treasure scenes are not initialised here; the main loop or the encounter
                    // session does that.
                    SubTreasure scene = new SubTreasure(entity.timespan, entity.logspan, entity.logid);
                    AddScene(scene, entity);
                } break;
        }
    }

    /// <summary>
    /// 進行状況を取得 データの終了通知
    /// </summary>
    protected void cbProgressDataEnd(svProgressMng.paramRequestProgressData request, bool comm)
    {
        // Recomputed from scratch each time the end callback fires.
        logspanTotal = TimeSpan.Zero;
        // Counts both battle and treasure scenes, since both are encounters for the session.
        int battleCount = 0;
        if (m_scenes != null)
        {
            foreach (SubScene scene in m_scenes)
            {
                if (scene != null)
                {
                    logspanTotal += scene.logspan;
                    // Logspans of all scene kinds go into logspanTotal.
                    if (scene.kind == SubScene.eKind.Battle || scene.kind == SubScene.eKind.Treasure)
                    {
                        battleCount++;
                    }
                }
            }
        }

        //時間順にソートする
        SortScenes();

        //メインループの開始
        StartCoroutineUpdate();

        //初期化報告
        SessionData_Mission session = svProgressMng.instance.sessionData;
        // Tells the session how many encounters the mission holds.
        session.ResetSessionData(battleCount);
    }

    /// <summary>
    /// パーティ固有の更新ループ中か
    /// </summary>
    public bool IsRunningUpdate()
    {
        // True from StartCoroutineUpdate until StopCoroutineUpdate.
        return (m_coroutine != null);
    }

    /// <summary>
    /// ループ開始
    /// </summary>
    public void StartCoroutineUpdate()
    {
        // A second call while the loop runs starts nothing.
        if (m_coroutine == null)
        {
            m_coroutine = CoroutineUpdate();
            StartCoroutine(m_coroutine);
        }
    }

    /// <summary>
    /// ループ終了
    /// </summary>
    public void StopCoroutineUpdate()
    {
        // Nulls the field so the loop can be started again later.
        if (m_coroutine != null)
        {
            StopCoroutine(m_coroutine);
            m_coroutine = null;
        }
    }

    /// <summary>
    /// 現在経過時間を取得
    /// </summary>
    public TimeSpan GetTimeSpan()
    {
        // The mission clock; the main loop compares scene times against it.
        return nowSpan;
    }

    public void UpdateNowSpan()
    {
        // While countUpNowSpan is false the clock stands still; StopWalk and SetUpdateFlag(false)
        // set that state.
        if (countUpNowSpan)
        {
            // nowSpan takes the value AddTime returns from the progress manager.
            nowSpan = svProgressMng.instance.AddTime();
        }
    }

    /// <summary>
    /// 現在経過時間を更新するかフラグ.
    /// </summary>
    public void SetUpdateFlag(bool flag)
    {
        // The main loop sets this back to true after every scene.
        countUpNowSpan = flag;
    }

    /// <summary>
    /// ログのスパンをスケールに
    /// 0 to 1 or over the scale.
    /// </summary>
    public float CalcTimeScale(TimeSpan time)
    {
        // Scales the time to a 0..1 fraction of timeTotal with five decimal digits kept in integer
        // ticks, then clamps. Example: time = 30 s, timeTotal = 120 s gives 25000, so the result
        // is 0.25. A timeTotal of zero ticks makes this divide by zero, and a very large
        // time.Ticks can overflow the multiplication by 100000 before the divide.
        long msecs = time.Ticks * 100000 / timeTotal.Ticks;
        return Mathf.Clamp01(msecs / 100000f);
    }

    /// <summary>
    /// 現在の時間スケール.
    /// </summary>
    public float GetTimeScale()
    {
        // Where the mission clock is on the progress bar, from 0 to 1.
        return CalcTimeScale(GetTimeSpan());
    }

    /// <summary>
    /// 指定シーンの取得
    /// </summary>
    protected SubScene GetNextScene(int index)
    {
        // Returns the scene at this position, or null past the end; the main loop ends on null.
        if (m_scenes != null)
        {
            if (m_scenes.Count > index)
            {
                return m_scenes[index];
            }
        }
        return null;
    }

    /// <summary>
    /// 全ユニットのロード
    /// </summary>
    private void AllUnitLoad()
    {
        // Runs once from Update through unitLoader.
        foreach (SubChara chara in m_members)
        {
            if (chara == null)
            {
                continue;
            }

            // Cleared so that AllUnitLoadWait sets up every member again after loading.
            chara.isEndSetup = false;

            // Non-avatar members load their own model; avatar members are set up from their
            // avatar.
            if (!chara.isAvatar)
            {
                chara.Load();
            }
            else
            {
                // Non-field missions pass true and field missions false.
                if (!EarthViewSwitch.instance.isMissionTypeField)
                {
                    chara.SetupWithAvatar(true);
                }
                else
                {
                    chara.SetupWithAvatar(false);
                }
            }
        }

        // Replaces itself with the wait step, which Update calls every frame until all members are
        // loaded.
        unitLoader = null;
        unitLoader += this.AllUnitLoadWait;
    }

    /// <summary>
    /// ロードしたユニットの状態をセットアップ
    /// </summary>
    private void SetupUnit(SubChara unit)
    {
        // Marks the member ready, then places it, updates its status UI and shows a casket for a
        // member with no HP.
        unit.isEndSetup = true;
        //MissionBossDirectionを行わないで遷移した場合は新規
        if (m_cutWalkDirection)
        {
            // When the walk-in is cut, the member appears at its default position at once.
            unit.transform.position = unit.defaultPos;
        }
        else
        {
            //帰りの場合横からスライドイン
            Vector3 retPos = unit.defaultPos;
            // retPos is where the slide ends; inPos starts 10 units to the left of it.
            Vector3 inPos = unit.defaultPos;
            // The member starts 10 units to the left of its default position and slides in over 2
            // seconds.
            inPos.x += -10.0f;
            unit.transform.position = inPos;
            // Slides from inPos to the default position over 2 seconds.
            unit.GotoTargetPointTime(retPos, 2.0f);
        }

        // Looks up the member by party and order to reflect saved HP.
        entityMember m = SingletonMonoBehaviour<dbMember>.instance.GetMember(partyNum, unit.order);
        if (m != null)
        {
            Earth.UI.ChangeMemberStatus(m);
            // A member at 0 HP or below starts as a casket and is flagged dead.
            if (m.hp <= 0)
            {
                //棺桶表示
                unit.SetCasket(true);
                unit.SetDeadFlag(true); //ダメーじアニメも再生しない
            }
        }

        //プリロードの終了
        unit.SetShadow();
    }

    /// <summary>
    /// 全ユニットのロードの終了を待つ
    /// </summary>
    private void AllUnitLoadWait()
    {
        // Stays true only if every non-null member has loaded by this frame.
        bool finalcheck = true;
        int n = 0;
        foreach (SubChara chara in m_members)
        {
            n++;
            if (chara == null)
            {
                continue;
            }
            // Loaded but not yet set up members get their model and setup on the first frame they
            // report loaded.
            if (chara.IsLoaded())
            {
                // isEndSetup keeps a member from being set up twice.
                if (!chara.isEndSetup)
                {
                    //アバターの場合、MissionAvatarManagerに任せている 読み込み
                    if (chara.loader != null)
                    {
                        // A member whose loader reports an error is skipped without setup, yet
                        // still counts as loaded for finalcheck.
                        if (chara.loader.IsError())
                        {
                            //エラー時
                            continue;
                        }
                    }

                    // Builds the member's model on the party layer.
                    CreateModel(chara);
                    // Setup comes after the model exists, since it moves the member's transform.
                    SetupUnit(chara);
                }
            }
            else
            {
                //まだの場合
                finalcheck = false;
            }
        }

        //全ユニットのロードが終了したらこの処理を呼び出さなくする
        if (finalcheck)
        {
            // This loader stops running once every member has loaded.
            unitLoader = null;
        }
    }

    public workObject[] GetFriendworks()
    {
        // May be null until the progress header arrives.
        return friend;
    }


    public void RequestSessionOnEndScene(SubScene scene, bool openFlag = false)
    {
        // Does nothing without a mission entity.
        entityDungeon dungeon = nguiMng.instance.missionEntity;
        if (dungeon != null)
        {
            // Battle and treasure scenes report their end; other kinds send nothing. Only treasure
            // passes the open flag.
            switch (scene.kind)
            {
                case SubScene.eKind.Battle:
                    CallEndencounter(scene, false, false, false);
                    break;
                case SubScene.eKind.Treasure:
                    CallEndencounter(scene, false, false, openFlag);
                    break;
            }
        }
    }

    public void CallEndencounter(SubScene scene, bool isGiveup, bool forceWin = false, bool openFlag = false)
    {
        // Progress details are read from table 1 at the scene's time; without them nothing is
        // sent.
        entityProgressDetails progDetail = SingletonMonoBehaviour<dbProgressDetails>.instance.Get(1, scene.time);
        if (progDetail == null)
        {
            return;
        }

        // Force win marks defeated as many enemies as the team or boss data lists.
        if (forceWin)
        {
            int enemyCount = 0;
            // Example: a team with enemy1 and enemy3 set counts 2 and marks enemies 1 and 2
            // defeated. Empty slots only reduce the count.
            if (dbEncounterEnemy.instance.Is(progDetail.enemyTeamId))
            {
                entityEncounterEnemy team = dbEncounterEnemy.instance.Get(progDetail.enemyTeamId);
                if (!string.IsNullOrEmpty(team.enemy1))
                {
                    enemyCount++;
                }
                if (!string.IsNullOrEmpty(team.enemy2))
                {
                    enemyCount++;
                }
                if (!string.IsNullOrEmpty(team.enemy3))
                {
                    enemyCount++;
                }
                if (!string.IsNullOrEmpty(team.enemy4))
                {
                    enemyCount++;
                }
            }
            else
            {
                // Without an encounter team, the dungeon's boss fields are counted instead.
                if (!string.IsNullOrEmpty(dungeonInfo.boss1))
                {
                    enemyCount++;
                }
                if (!string.IsNullOrEmpty(dungeonInfo.boss2))
                {
                    enemyCount++;
                }
                if (!string.IsNullOrEmpty(dungeonInfo.boss3))
                {
                    enemyCount++;
                }
            }
            // Enemies are numbered from 1 for defeatEnemy.
            for (int i=0; i<enemyCount; i++)
            {
                progDetail.defeatEnemy(i + 1);
            }
        }

        //通信
        SessionData_Mission session = svProgressMng.instance.sessionData;
        
        //リジューム用データを保存
        SubResumeParty.Timing resumeTiming = SubResumeParty.instance.battleTiming; //一時的に現在のタイミングを保存
        // Builds resume data as it should look after this encounter ends, without writing it to
        // storage. It advances the event index, encounter status and encounter number only long
        // enough to encode the Base64 payload for the server.
        SaveResumeData(sceneIndex+1, SubResumeParty.Timing.AfterBattle, false); //データをセット
        SubResumeParty.instance.currentEventIdx++;
        SubResumeParty.instance.encounterStatus = 1;
        SubResumeParty.instance.encounterNo++;
        string resumeData = SubResumeParty.instance.ToBase64();	//Base64データを一時変数に
        // Puts the singleton's fields back after encoding, so the local resume state still
        // describes the running encounter. The order matters: ToBase64 must run between the
        // increments and these restores.
        SubResumeParty.instance.currentEventIdx--;//次のイベント開始されたら、１戻して初期化したい。
        SubResumeParty.instance.encounterStatus = session.encounterStatus;
        SubResumeParty.instance.battleTiming = resumeTiming;	//現在のタイミングを帰してあげる
        SubResumeParty.instance.encounterNo--;

        //コントローラ通信の戦闘終了通知
        if (session.isDungeon)
        {
            //BOSS
            string teamId = progDetail.enemyTeamId;
            // Event id "b" swaps in the fixed boss team id, and the last argument of the end calls
            // is true for it.
            if (progDetail.eventid == "b")
            {
                teamId = GAMEDEFINE.dungeonMissionBossTeamId;
            }
            if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
            {
                // In multiplayer only the host reports the end, listing every enabled player with
                // its open flag.
                PlayerInfo host = SingletonMonoBehaviour<MultiPlayMng>.instance.GetHostPlayer();
                if (host != null && (host.userCode == SingletonMonoBehaviour<dbUser>.instance.GetUserCode()))
                {
                    // Players that are no longer enabled are left out of the list.
                    List<commMultiInfo> list = new List<commMultiInfo>();
                    Dictionary<PlayListKey, PlayerInfo> playerlist = SingletonMonoBehaviour<MultiPlayMng>.instance.GetPlayerList();
                    //パーティ全員分の
                    foreach (KeyValuePair<PlayListKey, PlayerInfo> info in playerlist)
                    {
                        if (info.Value.enable)
                        {
                            commMultiInfo comm = new commMultiInfo();
                            comm.userCode = info.Value.userCode;
                            comm.openFlag = info.Value.OpenFlag ? 1 : 0;
                            list.Add(comm);
                        }
                    }
                    //API EXPLORATION EncounterもAPI
                    session.API_ExplorationMultiEndencounter((scene.kind == SubScene.eKind.Battle) ? (int)eLOG_TYPE.BATTLE : (int)eLOG_TYPE.TREASURE, teamId, list, resumeData, isGiveup, progDetail.GetDefeatEnemyIdList(), progDetail.additionEnemies, progDetail.eventid == "b");
                }
                else
                {
                    // A non-host only passes its defeated and added enemies to the session; no end
                    // call is sent.
                    session.FAKE_ExplorationMultiChildEndencounter(progDetail.GetDefeatEnemyIdList(), progDetail.additionEnemies);
                }
            }
            else
            {
                // Single-play dungeon end carries the used items, resume payload, giveup flag and
                // open flag.
                session.API_ExplorationDungeonEndencounter((scene.kind == SubScene.eKind.Battle) ? (int)eLOG_TYPE.BATTLE : (int)eLOG_TYPE.TREASURE, teamId, progDetail.UseItemToList(), resumeData, isGiveup, progDetail.GetDefeatEnemyIdList(), progDetail.additionEnemies, openFlag, progDetail.eventid == "b");
            }
        }
        else
        {
            // On a field mission a giveup sends no encounter end.
            if (!isGiveup)
            {
                string teamId = progDetail.enemyTeamId;
                if (progDetail.eventid == "b")
                {
                    teamId = GAMEDEFINE.dungeonMissionBossTeamId;
                }
                // Field ends are always reported as battles and pass null for the added enemies.
                session.API_ExplorationFieldEndencounter((int)eLOG_TYPE.BATTLE, teamId, progDetail.UseItemToList(), resumeData, progDetail.GetDefeatEnemyIdList(), null, progDetail.eventid == "b");
            }
        }
    }

    public void SaveResumeData(int battleIndex, SubResumeParty.Timing timing, bool isSave = true)
    {
        // Writes into the shared SubResumeParty instance. With isSave false the data is only
        // staged, as CallEndencounter and EncountSession need for their payloads.
        var instance = SubResumeParty.instance;
        instance.missionId      = this.dungeonName;
        instance.missionIndex   = 0;
        // Encounter number, status, event index and time come from the live session.
        instance.encounterNo    = svProgressMng.instance.sessionData.encounterNo;
        instance.encounterStatus= svProgressMng.instance.sessionData.encounterStatus;
        // Stores one less than the progress count id.
        instance.countID        = dbProgress.instance.countID-1;
        instance.battleIndex    = battleIndex;
        instance.battleTiming   = timing;
        instance.currentEventIdx= svProgressMng.instance.sessionData.currentEventIdx;
        // The time comes from the progress manager rather than from nowSpan.
        instance.time           = svProgressMng.instance.GetTime(); //TimeSpanに型変更
        //パーティーデータ
        entityMember m = SingletonMonoBehaviour<dbMember>.instance.GetMember(partyNum, GAMEDEFINE.PARTY_MEMBER_MAX);
        // The member in the last slot is written as the resume friend.
        if (m != null)
        {
            SubResumeParty.instance.MemberToSubResumeFriend(instance.friend, m);
        }
        //HP状況
        workObject[] friends = GetFriendworks();
        // Without friend work data every HP slot is set to -1, which ResumeMission reads as "not
        // recorded".
        if (friends != null)
        {
            for (int i = 0; i < friends.Length; i++)
            {
                workObject work = friends[i];
                if (work != null)
                {
                    // Resume slots are indexed like the friend work array, by member position from
                    // zero. A value of -1 marks HP as unknown, and resume then skips those slots.
                    instance.hp[i] = work.hp;
                    instance.status[i] = work.statusMng.status;
                }
            }
        }
        else
        {
            // Only the HP slots are reset; status slots keep what they held.
            for (int i = 0; i < instance.hp.Length; i++)
            {
                instance.hp[i] = -1;
            }
        }

        //スキルゲージの蓄積状況
        Earth.Battle.WindowUIContinueData winData = Earth.Battle.WindowUIContinueData.StoreContinueData();
        // Skill gauge data is copied per character when the battle UI can provide it.
        if (winData != null)
        {
            for (int i = 0; i < winData.charaDatas.Length; i++)
            {
                instance.skillGauge[i] = winData.charaDatas[i];
            }
        }


        //各進行度の状況
        entityProgress entity = dbProgress.instance.Get(partyNum);
        // Baggage items and cooking are rebuilt from the progress entity; a missing entity leaves
        // the previous lists.
        if (entity != null)
        {
            //バックレット
            instance.item.Clear();
            // Items are stored as id and count.
            if (entity.baggageItems != null)
            {
                foreach (KeyValuePair<string, infoItem> item in entity.baggageItems)
                {
                    instance.item.Add(item.Key, item.Value.num);
                }
            }
            instance.cooking.Clear();
            if (entity.baggageCooking != null)
            {
                instance.cooking.AddRange(entity.baggageCooking);
            }
        }
        // Item recast times are stored only when the window data exists.
        if (winData != null)
        {
            instance.itemUIRecast = winData.itemUIDatas;
        }

        //進行
        List<entityProgressDetails> detailList = dbProgressDetails.instance.Get(partyNum);
        // Progress details are replaced by the current list for this party.
        instance.progressDetail.Clear();
        foreach (entityProgressDetails entDetail in detailList)
        {
            instance.progressDetail.Add(entDetail);
        }
        //ミッションターゲット
        instance.missionTarget = resultData.data;
        // Only a true isSave writes to storage.
        if (isSave)
        {
            instance.Save();
        }
    }

    private void DeleteResumeData()
    {
        // Removes the stored resume data.
        SubResumeParty.instance.Delete();
    }

    /// <summary>
    /// プリロードの終了を待つ
    /// </summary>
    public bool WaitEndPreload()
    {
        // False while the background is still loading.
        if (!m_bg.IsLoaded())
        {
            return false;
        }
        // True only when every non-null member finished setup.
        bool isEnd = true;
        foreach (SubChara chara in m_members)
        {
            if (chara == null)
            {
                continue;
            }
            if (!chara.isEndSetup)
            {
                isEnd = false;
            }
        }
        if (isEnd)
        {
            return true;
        }
        return false;
    }

    //--------------------------------------------------
    // コルーチン
    //--------------------------------------------------
    /// <summary>
    /// ミッション解析とか
    /// </summary>
    protected IEnumerator CoroutineInit()
    {
        // Starts the battle manager, then empties every cached battle log turn list before
        // clearing the log database.
        SingletonMonoBehaviour<svBattleMng>.instance.Init();
        // Keys are copied first so the cache can be cleared while iterating.
        var keys = new List<string>(SingletonMonoBehaviour<dbLogBattle>.instance.m_cache.Keys);
        foreach (var key in keys)
        {
            var turnList = SingletonMonoBehaviour<dbLogBattle>.instance.m_cache[key];
            for (var index = 0; index < turnList.Count; index++)
            {
                turnList[index].Clear();
            }

            turnList.Clear();
        }

        // The log database is cleared after its contents were emptied.
        SingletonMonoBehaviour<dbLogBattle>.instance.Clear();

        //通信確認
        SessionData_Mission session = svProgressMng.instance.sessionData;
        // A new mission waits for the server's start call; a resumed one skips the wait.
        if (session != null)
        {
            // The start response flag differs for dungeon and field sessions.
            if (!SubResumeParty.instance.IsContinue())
            {
                if (session.isDungeon)
                {
                    while (!session.isFinishExplorationDungeonStart)
                    {
                        // A forced end while waiting leaves CoroutineInit at once, and the
                        // caller's loop then sees the forced end.
                        if (SingletonMonoBehaviour<SubPartyMng>.instance.m_isForceEnd)
                        {
                            yield break;
                        }
                        yield return null;
                    }
                }
                else
                {
                    while (!session.isFinishExplorationFieldStart)
                    {
                        if (SingletonMonoBehaviour<SubPartyMng>.instance.m_isForceEnd)
                        {
                            yield break;
                        }
                        yield return null;
                    }
                }
            }
        }

        //マルチ通信の場合は開始前に次券を送っておく
        if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
        {
            // In multiplayer the mission start is sent before the window opens.
            SingletonMonoBehaviour<SubPartyMng>.instance.connect.MultiMissionStart();
        }

        //コントローラが現れて
        Earth.BattleUI.Window.Open(partyNum);
        // A missing cooking list becomes empty so the counts below are safe.
        if (CookingList == null)
        {
            CookingList = new List<string>();
        }
        // Party effects start from their base values for every mission.
        InitPartyInvoke();
        //料理効果を設定
        if (CookingList.Count > 0)
        {
            // Preloads the food effect when any dish is active.
            effectManager.Load("ef_food01", 20);
            for (int i = 0; i < CookingList.Count; i++)
            {
                // Each dish lists passive skills; only contents of 900 or more change party
                // effects.
                entityFoodMaster foodEntity = dbFoodMaster.instance.Get(CookingList[i]);
                for (int j = 0; j < foodEntity.effective.Length; j++)
                {
                    entityPassiveSkill cookSkill = dbPassiveSkill.instance.Get(foodEntity.effective[j]);
                    // Passive-skill content values of 900 and above map onto ePartyInvoke by
                    // subtracting 900. For example, 902 maps to ExpRate. A value of 906 or more
                    // gives Num or beyond, and the Add/Mul helpers ignore it.
                    if (cookSkill != null && cookSkill.content >= 900)
                    {
                        ePartyInvoke kind = (ePartyInvoke)(cookSkill.content - 900);
                        // ExpRate and GoldRate add valueAdd as a percent onto the base 1.0.
                        if (kind == ePartyInvoke.ExpRate || kind == ePartyInvoke.GoldRate)
                        {
                            // Exp and gold get valueAdd taken as a percent. For example, valueAdd
                            // 20 adds 0.2, so the base 1.0 becomes 1.2.
                            AddPartyInvoke(kind, cookSkill.valueAdd / 100.0f);
                        }
                        else if (kind == ePartyInvoke.RareDropRate ||	// 未使用.
                                kind == ePartyInvoke.RareMonsterRate) //使用中.
                        {
                            // Example: a RareMonsterRate dish with valueRate 1.5 turns 1.0 into
                            // 1.5; a second such dish makes it 2.25.
                            MulPartyInvoke(kind, cookSkill.valueRate);
                        }
                        else if (kind == ePartyInvoke.LuckRate)
                        {
                            // A LuckRate skill feeds both luck entries: valueAdd into LuckAdd and
                            // valueRate into LuckRate, both from 0.
                            AddPartyInvoke(ePartyInvoke.LuckAdd, cookSkill.valueAdd);
                            AddPartyInvoke(ePartyInvoke.LuckRate, cookSkill.valueRate);
                        }
                    }
                }
            }
            // The set meal bonus is applied on top of the individual dish effects, using the same
            // mapping.
            string cookedFoodId = dbFoodSetMast.instance.GetSetFoodId(CookingList, EarthUtil.NowUnixTime());
            // An empty id means the set meal bonus does not apply.
            if (!string.IsNullOrEmpty(cookedFoodId))
            {
                entityFoodMaster foodEntity = dbFoodMaster.instance.Get(cookedFoodId);
                for (int j = 0; j < foodEntity.effective.Length; j++)
                {
                    entityPassiveSkill cookSkill = dbPassiveSkill.instance.Get(foodEntity.effective[j]);
                    if (cookSkill != null && cookSkill.content >= 900)
                    {
                        ePartyInvoke kind = (ePartyInvoke)(cookSkill.content - 900);
                        if (kind == ePartyInvoke.ExpRate || kind == ePartyInvoke.GoldRate)
                        {
                            AddPartyInvoke(kind, cookSkill.valueAdd / 100.0f);
                        }
                        else if (kind == ePartyInvoke.RareDropRate ||
                                kind == ePartyInvoke.RareMonsterRate)
                        {
                            MulPartyInvoke(kind, cookSkill.valueRate);
                        }
                        else if (kind == ePartyInvoke.LuckRate)
                        {
                            AddPartyInvoke(ePartyInvoke.LuckAdd, cookSkill.valueAdd);
                            AddPartyInvoke(ePartyInvoke.LuckRate, cookSkill.valueRate);
                        }
                    }
                }
            }
        }

        // Clears the manager's battle state and unlocks the pause menu and cooking windows for the
        // new mission.
        SingletonMonoBehaviour<SubPartyMng>.instance.m_battleStatus = eBattleStatus.None;
        SingletonMonoBehaviour<SubPartyMng>.instance.m_isForceEndMission = false;
        SingletonMonoBehaviour<SubPartyMng>.instance.StopErrorOnStart();
        Earth.BattleUI.PauseMenu.DontOpen = false;
        Earth.BattleUI.CookInfoWindow.Lock = false;
        Earth.BattleUI.CookInfo.Lock = false;
        // Resumes battle flow for this party before the walk begins.
        SingletonMonoBehaviour<SubPartyMng>.instance.ResumeBattle((int)partyNum, true);
        // Battle speed returns to normal at every mission start.
        Earth.BattleUI.Switch.Get().ChangeSpeed(GAMEDEFINE_EXT.MOVE_SPEED_NORMAL); //通常速度に戻す
        //カメラ演出
        m_camScript.SetCutPosFlag(false);
        // The mission begins in walk mode.
        SingletonMonoBehaviour<SubPartyMng>.instance.SetBattleMode(eBattleMode.Walk);

        // Members are created here if the party was not preloaded.
        if (m_members == null)
        {
            PreLoadSubParty((int)partyNum);
        }

        EffectBunch.Bunch bunch = null;
        string missionLabelID = null;
        // The start effect is skipped for a resumed mission.
        if (!SubResumeParty.instance.IsContinue())
        {
            missionLabelID = nguiMng.instance.missionLabelID;
            euiEffectBunch effectBunch = nguiMng.instance.GetScene<euiEffectBunch>();
            // The effect plays only when an effect-bunch scene exists.
            playMissionStartEffect = (effectBunch != null);
            if (playMissionStartEffect && dungeonInfo != null)
            {
                // Field missions use the leave effect; other missions use the start effect.
                if(dungeonInfo.IsFieldMission())
                {
					bunch = effectBunch.LoadInstance(
						new EffectBunch.Desc(euiEffectBunch.eKind.MISSION_LEAVE,missionLabelID,dungeonInfo.caption)
					   );
				}
				else
				{
					bunch = effectBunch.LoadInstance(
						new EffectBunch.Desc(euiEffectBunch.eKind.MISSION_START, missionLabelID, dungeonInfo.caption)
					);
				}
            }
        }

        //背景ロード
        if (m_bg == null)
        {
            PreLoadBG(null, false);
        }

        // Waits until the background has been loaded and created.
        while (!m_isDungeonSetup)
        {
            yield return new WaitForEndOfFrame();
        }

        // No members ends the initialisation here.
        if (m_members == null)
        {
            yield break;
        }
        // Waits frame by frame until every non-null member has finished setup in AllUnitLoadWait.
        while (true)
        {
            bool endSetup = true;
            foreach (SubChara chara in m_members)
            {
                if (chara == null)
                {
                    continue;
                }
                if (!chara.isEndSetup)
                {
                    endSetup = false;
                }
            }
            // The wait ends as soon as every non-null member is set up.
            if (endSetup)
            {
                break;
            }
            yield return new WaitForEndOfFrame();
        }

        if (dungeonInfo != null)
        {
            // Local missions put every member on the walking vehicle.
            if (dungeonInfo.type == eMISSION_TYPE.LOCAL)
            {
                foreach (SubChara chara in m_members)
                {
                    // Every member gets the same walking vehicle id.
                    chara.SetTransporter(dbVehicle.walkVehicleId);
                }
            }

            //フィールドミッションのデータをダウンロードする
            if (dungeonInfo.IsFieldMission() && !dungeonInfo.objectId.Contains("debug"))
            {
                //ファイル名は、開発確認用script/ワールドダウンロードリストから
                string path = "mission/" + dungeonInfo.objectId + "_" + dungeonInfo.index;
                // Downloads the field mission data if needed, and waits when a coroutine comes
                // back.
                Coroutine cor = ExternalMng.instance.RealtimeDownload(path);
                if (cor != null)
                {
                    yield return cor;
                }
                // Loads the field mission after the download finishes.
                navUtil.LoadFieldMission(dungeonInfo);
            }
        }

        // Starts fully faded; CoroutineUpdate fades in once the mission begins, except on a
        // mid-battle resume.
        m_fade.SetAlpha(1f);
        // A new camera effect component is added for this mission; Close destroys it.
        subCamDirect = this.gameObject.AddComponent<SubCameraDirection>();
        //シーンチェック
        if (m_scenes == null)
        {
            // Without scenes the party closes; initialisation still continues after Close returns.
            yield return Close("m_scenes == null");
        }
        else
        {
            // Starting to walk also plays Walk on members and pulls the camera in.
            isWalking = true; //歩いている
        }

        // From here the party counts as ready for battle.
        isEndSetup = true;

        // 強制セット.
        // スキルオーブを押したタイミング次第でバトルの開始位置がずれないようにしている
        m_camScript.SetPosType(m_camScript.GetPosType(), 0.0f, 0.0f, 0.0f);

        // Route start node for field missions; null when there is no dungeon.
        var node = (dungeonInfo != null) ? dungeonInfo.GetRouteNodeS() : null;
        earthUI.instance.PreFieldMissionCamera();
        if (node != null && dungeonInfo != null)
        {
            // The earth side gets the route objects, start position and whether this is a resume.
            earthUI.instance.InitializeFieldMission(dungeonInfo.routeObjectIdS, dungeonInfo.routeObjectIdE, node.pos, SubResumeParty.instance.IsContinue());

            // The initialization process on the earth side of the movement area was done.
            // Since there is a possibility that the Terrain is being switched if this is completed, piling up the completion flag here
            while (TerrainUpdater.instance.IsNowTerrainSwitch)
            {
                yield return 0;
            }
        }
        // Inside-type missions load the field dungeon travel setup only on a fresh start;
        // ResumeMission does it on resume.
        if (!SubResumeParty.instance.IsContinue())
        {
            if (dungeonInfo != null)
            {
                // Only the IN mission type uses this travel setup.
                if (dungeonInfo.type == eMISSION_TYPE.IN)
                {
                    yield return StartCoroutine(navMng.instance.StartTravel_for_FieldDungeon_LoadSetup((int)partyNum, dungeonInfo));
                }
            }
        }

        if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
        {
            // In multiplayer, waits for the battle window to finish its own init before disabling
            // the switch UI.
            euiBattleWindow ui;
            Earth.BattleUI.Window.Get(partyNum, out ui, true);
            // Polls every frame until the window reports init.
            while (!ui.isInit)
            {
                yield return null;
            }
            // Keeps the switch disabled until the final multiplayer setup below.
            Earth.BattleUI.Switch.Enable(partyNum, false, false, true);
        }

        // Waits while the window is still playing its opening.
        while (Earth.BattleUI.Window.IsPlay(partyNum))
        {
            yield return null;
        }

        // A multiplayer client whose player number equals ENEMY_1 collects the four friend
        // characters' skill buttons to build the enemy skill set guide.
        if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti() && SingletonMonoBehaviour<MultiPlayMng>.instance.GetPlayerNum() == (int)eBATTLE_INDEX.ENEMY_1)
        {
            // One list per friend slot, in button order; a slot without UI adds an empty list.
            List<List<string>> skillListList = new List<List<string>>();
            for (eBATTLE_INDEX i = eBATTLE_INDEX.FRIENDS_1; i <= eBATTLE_INDEX.FRIENDS_4; i++)
            {
                List<string> skillList = new List<string>();
                euiBattleChara charaUI;
                if (Earth.BattleUI.Chara.Get((int)partyNum, i, out charaUI, true))
                {
                    euiBattleSkillButton[] skills = charaUI.GetSkillButtons();
                    foreach (euiBattleSkillButton skill in skills)
                    {
                        skillList.Add(skill.skillId);
                    }
                }
                skillListList.Add(skillList);
            }
            // Fills the skill set guide once for the whole mission.
            skillsetData.initSkillSetData(skillListList);
        }


        if (dungeonInfo != null)
        {
            // Default BGM is the dungeon's mission BGM.
            string bgmId = dungeonInfo.bgmMission;
            // On field missions, if the route's first edge material equals the dungeon's vehicle
            // material, the vehicle BGM is used instead.
            if (dungeonInfo.IsFieldMission())
            {
                var partyNo = 1;
                var map = navMng.instance.GetSearchMap(partyNo);
                // Without a search map or selected route the init ends here, before BGM, start
                // effect, mission targets and multiplayer hooks are set.
                if (map == null)
                {
                    yield break;
                }
                var result = map.GetSelectRoute();
                if (result == null || result.routepathid == null)
                {
                    yield break;
                }

                if (result != null)
                {
                    var edge = result.GetFirstEdge();
                    // Only the first edge decides the vehicle BGM.
                    if (edge != null && ((int)edge.GetMaterial() == dungeonInfo.vehicleMaterial))
                    {
                        var temp = dungeonInfo.GetVehicleBGMId();
                        if (temp != null)
                        {
                            bgmId = temp;
                        }
                    }
                }
            }

            // Pushes the BGM for the battle sound scene, then starts it.
            SingletonMonoBehaviour<SoundMng>.instance.PushBGM(bgmId, eSOUNDSCENE.BATTLE, false, 1100);  //BGM開始
            SingletonMonoBehaviour<SoundMng>.instance.PlayBGM();
        }


        // Switches the view to the mission mode.
        SingletonMonoBehaviour<Switcher>.instance.Set(EarthViewSwitch.instance.GetMissionMode());

        //ミッション演出
        if (bunch != null)
        {
            //現在のiOSでは、演出中のゲーム起動突っ込みが発生する事がある。
            //ロードが中途で始まった際、失敗する件。
            while (!bunch.isLoaded)
            {
                yield return null;
            }
            //フィールドの場合第二演出
            CoroutineMng.Start(bunch.PlayLifeAfterLoad());
            // Field and normal missions use different start sounds.
            if (dungeonInfo.IsFieldMission())
            {
                SingletonMonoBehaviour<SoundMng>.instance.PlaySE("MISSION_FIELD_START_EFFECT", -1.0f, -1.0f);
            }
            else
            {
                SingletonMonoBehaviour<SoundMng>.instance.PlaySE("MISSION_START_EFFECT", -1.0f, -1.0f);
            }
        }

        if (dungeonInfo != null)
        {
            // Mission targets start from the dungeon's list and the current member count.
            resultData.Init(dungeonInfo.missionTargets, GetMemberCount());
        }

        if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
        {
            //受け取り許可
            yield return CoroutineMng.Start(SingletonMonoBehaviour<SubPartyMng>.instance.connect.SyncWait());
            // Touch is turned off for this client's own characters until multiplayer setup is
            // done.
            for (eBATTLE_INDEX index = eBATTLE_INDEX.FRIENDS_1; index <= eBATTLE_INDEX.FRIENDS_4; index++)
            {
                // Only characters owned by this client are locked.
                if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMyChara(index))
                {
                    Earth.Battle.LuaEvent.SkillListControl.SetTouchEnable(false, index);
                    Earth.Battle.LuaEvent.SkillButtonControl.SetTouchEnable(false, index);
                }
            }
            // Touch state for the skill buttons is refreshed after the locks.
            Earth.BattleUI.Chara.UpdateSkillButtonTouchStateFromGlobal((int)partyNum);
            // Registers receivers for remote orb moves, orb gauges and speed changes.
            SingletonMonoBehaviour<SubPartyMng>.instance.connect.SetMoveOrbCb(this.MultiMoveOrbCB);
            SubPartyUI.RegisterCallBackOnMoveCenterSkillButton(partyNum, this.MoveOrbCb);
            SingletonMonoBehaviour<SubPartyMng>.instance.connect.SetOrbGaugeCb(this.MultiOrbGaugeCB);
            SingletonMonoBehaviour<SubPartyMng>.instance.connect.SetSpeedFlagCb(Earth.BattleUI.Switch.Get().MultiReceiveSpeed);
        }

        if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
        {
            // The switch UI is re-enabled in its multiplayer form.
            Earth.BattleUI.Switch.Enable(partyNum, false, true, true);
            Earth.BattleUI.Chara.SetMultiMode((int)partyNum);
        }
    }

    /// <summary>
    /// ミッション再開（CoroutineInit後に呼び出し.）
    /// </summary>
    private IEnumerator ResumeMission()
    {
        // Restores state from the resume data. It runs after CoroutineInit, since members, scenes
        // and window must exist.
        var resume = SubResumeParty.instance;
        // battleIndex holds the index of the next scene to play, so every scene before it is
        // forced to finish. The main loop then increments sceneIndex and resumes at battleIndex.
        sceneIndex = resume.battleIndex - 1;
        for (int i=0; i<=sceneIndex; i++)
        {
            // Scenes already played are marked finished instead of replayed.
            SubScene sceneNext = this.GetNextScene(i);
            if (sceneNext != null)
            {
                sceneNext.ForceFinish();
            }
        }
        // Without friend work data nothing else is restored.
        workObject[] friends = GetFriendworks();
        if (friends == null)
        {
            yield break;
        }
        for (int i = 0; i < friends.Length; i++)
        {
            // Saved HP replaces the work HP only where it was recorded.
            workObject work = friends[i];
            // A negative saved HP means "not recorded", so the current value is kept.
            if (work != null && resume.hp[i] >= 0)
            {
                // HP comes first so the dead check below uses the restored value.
                work.hp = resume.hp[i];
                SubChara chara = GetMemberFromIndex(i);
                // A member restored as dead is flagged so it plays no damage animation.
                if (chara != null && work.IsDead())
                {
                    //（初期バトルが死亡シーンから始まる場合がある。）
                    chara.SetDeadFlag(true);
                }
            }
        }

        for (int i = 0; i < friends.Length; i++)
        {
            workObject work = friends[i];
            if (work != null)
            {
                // Every friend gets the same saved attack target.
                work.afterSkillTarget = (eBATTLE_INDEX)resume.fAtkTarget;
                if (resume.status[i] != null)
                {
                    // Saved statuses replace the current ones; the id, rank, count and entity are
                    // copied for each.
                    work.statusMng.status.Clear();
                    foreach(var pair in resume.status[i])
                    {
                        string key = pair.Key;
                        // Added with its rank, then the fields are copied from the saved entry.
                        work.statusMng.Add(key, pair.Value.rank);
                        work.statusMng.status[key].count = pair.Value.count;
                        work.statusMng.status[key].rank = pair.Value.rank;
                        work.statusMng.status[key].id = pair.Value.id;
                        // The entity is looked up again from the status database by key.
                        work.statusMng.status[key].entity = dbStatusChange.instance.Get(key);
                        entityStatusChange status;
                        // Effects are restored only when the saved status id exists in the
                        // database.
                        if (dbStatusChange.instance.Get(pair.Value.id, out status))
                        {
                            string effectName = status.GetLoopEffect(pair.Value.rank);
                            // Preloads the status loop effect for its rank.
                            effectManager.Load(effectName, 20);
                            //リジュームした際のステータスエフェクトが、一瞬（プリロード時点迄）表示される。
                            SubChara chara = GetMemberFromIndex(i);
                            if (chara != null && !string.IsNullOrEmpty(effectName))
                            {
                                // The effect plays at the member's effect position, or on a bone
                                // node when the effect data names one.
                                Vector3 pos = chara.GetEffectPosition(effectName);
                                entityEffect entEff = dbEffect.instance.Get(effectName);
                                ParticleController effect;
                                // SelfBone effects with a node name follow that child transform;
                                // all others play at a fixed position.
                                if (entEff != null && entEff.basePos == (int)SubEffectManager.eTarget.SelfBone)
                                {
                                    if (!string.IsNullOrEmpty(entEff.nodeName))
                                    {
                                        // Played at the origin with the node as target, so the
                                        // node gives the position.
                                        effect = PlayEffect(effectName, Vector3.zero, 1f, chara.transform.FindChild(entEff.nodeName));
                                    }
                                    else
                                    {
                                        effect = PlayEffect(effectName, pos);
                                    }
                                }
                                else
                                {
                                    effect = PlayEffect(effectName, pos);
                                }

                                // Records the effect, priority and rank in the member's effect
                                // table under the status key.
                                SubChara.StatusEffect sf = new SubChara.StatusEffect();
                                sf.effect = effect;
                                sf.priority = status.effectPriority;
                                sf.rank = pair.Value.rank;

                                // Dictionary.Add throws if the member already has an effect under
                                // this key.
                                chara.effectDict.Add(key, sf);
                                // Shows the status effect right away.
                                chara.SetActiveStatusEffect(false); //新規のエフェクトなので優先度関係なく表示する
                            }
                        }
                    }
                }
                // Saved action values are copied by position into the work object.
                if (resume.doActionArray[i] != null)
                {
                    for (int ii = 0; ii < resume.doActionArray[i].Length; ii++)
                    {
                        // Copies as many entries as the saved array holds.
                        work.doAction[ii] = resume.doActionArray[i][ii];
                    }
                }
            }
        }

        //ステータスエフェクトを先読みさせておく
        for (int i = 0; i < resume.statusEnemy.Length; i++)
        {
            // Enemy status effects are only preloaded here; enemies do not exist yet.
            if (resume.statusEnemy[i] != null)
            {
                foreach (var pair in resume.statusEnemy[i])
                {
                    entityStatusChange status;
                    // Only statuses found in the database are preloaded.
                    if (dbStatusChange.instance.Get(pair.Value.id, out status))
                    {
                        string effectName = status.GetLoopEffect(pair.Value.rank);
                        effectManager.Load(effectName, 20);
                    }
                }
            }
        }
        if (resume.cooking != null)
        {
            // The saved cooking list replaces the current one.
            CookingList = new List<string>(resume.cooking);
        }
        if (resume.progressDetail != null)
        {
            // Progress details for this party are replaced by the saved list.
            dbProgressDetails.instance.Get(partyNum).Clear();
            foreach (entityProgressDetails dtl in resume.progressDetail)
            {
                dbProgressDetails.instance.Get(partyNum).Add(dtl);
            }
            //アイテム取得済
            for (int i = 0; i < resume.progressDetail.Count; i++)
            {
                //全てのログをとっているので通常の通知・演出はしない
                entityProgressDetails detail = resume.progressDetail[i];
                // Items already gained are re-added to the drop UI without the usual notice.
                // Treasure items count only when the box was opened.
                if (!string.IsNullOrEmpty(detail.itemid1) && detail.itemid1 != GAMEDEFINE.NoneItemID)
                {
                    // Non-treasure entries always add their item; treasure entries need
                    // openTreasure.
                    if (detail.type != (int)eLOG_TYPE.TREASURE || detail.openTreasure)
                    {
                        yield return Earth.BattleUI.DropItem.Add(partyNum, detail.itemid1, detail.itemnum1);
                    }
                }
                else if (!string.IsNullOrEmpty(detail.treasureBoxId))
                {
                    // Without an item id, an entry with a treasure box id adds the box instead.
                    yield return Earth.BattleUI.DropItem.Add(partyNum, detail.treasureBoxId, detail.itemnum1);
                }
            }
        }

        // Saved mission targets are used only when the saved data reports ready.
        if (resume.missionTarget.isReady)
        {
            resultData.data = resume.missionTarget;
        }

        for (int i = 0; i < m_members.Count; i++)
        {
            // HP of -1 means unrecorded, and the database keeps its value.
            if (resume.hp[i] >= 0)
            {
                // Member slots in the database are one-based, hence i + 1.
                SingletonMonoBehaviour<dbMember>.instance.SetMemberHP((int)partyNum, i + 1, (int)resume.hp[i]);
            }
        }

        if (dungeonInfo != null)
        {
            // Local missions show dead members as caskets.
            if (dungeonInfo.type == eMISSION_TYPE.LOCAL)
            {
                for (int i = 0; i < m_members.Count; i++)
                {
                    workObject work = friends[i];
                    // friends is indexed by the same position as m_members.
                    if (work != null && work.IsDead())
                    {
                        //Casket処理
                        m_members[i].SetCasket(true);
                    }
                }
            }
        }

        for (int i = 0; i < m_members.Count; i++)
        {
            euiBattleWindow ui;
            // Each member's saved skill gauge goes to the matching UI character.
            if (Earth.BattleUI.Window.Get((int)partyNum, out ui, true))
            {
                // UI characters are one-based.
                euiBattleChara uiChara = ui.GetChara(i + 1);
                if (uiChara != null)
                {
                    uiChara.SetContinueData(ref resume.skillGauge[i]);
                }
            }
        }

        euiBattleEnemyStatus euiEnemyStatus;
        // Saved enemy gauges are keyed by battle index, from ENEMY_1 on.
        if (Earth.BattleUI.EnemyStatusUI.Get((int)partyNum, out euiEnemyStatus))
        {
            Earth.Battle.EnemyUIContinueData data = new Earth.Battle.EnemyUIContinueData();
            for (int i = 0; i < resume.enemySkillGauge.Length; i++)
            {
                eBATTLE_INDEX btlIndex = eBATTLE_INDEX.ENEMY_1 + i;
                // Example: the third saved gauge goes to ENEMY_1 + 2.
                data.enemies.Add(btlIndex, resume.enemySkillGauge[i]);
            }
            euiEnemyStatus.SetContinueData(ref data);
        }

        //アイテム使用回復処理
        Earth.BattleUI.Item.SetContinueData((int)partyNum, resume.itemUIRecast);


        //料理効果を再表示させる
        if (CookingList.Count > 0)
        {
            // Only the first dish's message is shown again.
            entityFoodMaster cook = dbFoodMaster.instance.Get(CookingList[0]);
            if (cook != null)
            {
                Earth.BattleUI.CookInfo.AddCookInfo((int)partyNum, cook.invokeMsgId);
            }
        }
        // Gauges stay stopped until a battle or camera effect starts them.
        StopAllGauge();
        // Resuming before or during a battle raises the begin counter, because that encounter was
        // begun on the server before the save.
        if (SubResumeParty.instance.IsResumeTiming(SubResumeParty.Timing.BeforeBattle) || SubResumeParty.instance.IsResumeTiming(SubResumeParty.Timing.PlayingBattle))
        {
            SingletonMonoBehaviour<svProgressMng>.instance.sessionData.IncBeginCounter();
        }
        // Session state from the save replaces the live session's dungeon start data, progress id
        // and event index.
        SingletonMonoBehaviour<svProgressMng>.instance.sessionData.commDungeonStartData = resume.commDungeonStartData;
        SingletonMonoBehaviour<svProgressMng>.instance.sessionData.progressId = resume.progressId;
        SingletonMonoBehaviour<svProgressMng>.instance.sessionData.currentEventIdx = resume.currentEventIdx;
        // The mission clock goes back to the saved time, in both this party and the progress
        // manager.
        nowSpan = SubResumeParty.instance.time;
        // Keeps the progress manager's clock in step with nowSpan.
        SingletonMonoBehaviour<svProgressMng>.instance.SetTime(nowSpan);
        if (dungeonInfo != null && dungeonInfo.type == eMISSION_TYPE.IN)
        {
            // Inside-type missions reload the travel setup, then restart travel.
            yield return StartCoroutine(navMng.instance.StartTravel_for_FieldDungeon_LoadSetup((int)partyNum, dungeonInfo));
            navMng.instance.StartTravel_for_FieldDungeon((int)partyNum, dungeonInfo);
        }
        else
        {
            // Counts dead members already placed, for the slot shift below.
            int deadCount = 0;
            for (int i = 0; i < m_members.Count; i++)
            {
                SubChara chara = m_members[i];
                workObject work = friends[i];
                // Living members move forward to fill slots, and dead members are sent to the rear
                // slots, starting from the last one. Example with 4 slots where member 2 is dead:
                // member 1 goes to slot 1, member 2 to slot 4, member 3 to slot 2, member 4 to
                // slot 3.
                int order = chara.order - deadCount;
                if (work != null && work.IsDead())
                {
                    order = GAMEDEFINE.PARTY_MEMBER_MAX - deadCount;
                    ++deadCount;
                }
                chara.defaultPos = SingletonMonoBehaviour<SubPartyMng>.instance.GetPosition(order);
                // Zero time, so members jump straight to their slots.
                chara.GotoTargetPointTime(chara.defaultPos, 0f);
            }
        }
        // Environment sound resumes for the active field user.
        if (EarthViewSwitch.instance.isMissionTypeField)
        {
            var user = navMng.instance.GetActiveUser();
            if (user != null)
            {
                user.canPlayEnvironmentSound = true;
            }
        }
        // Ends the continue state at the Start timing.
        resume.EndContinue(SubResumeParty.Timing.Start);
        // After the tutorial the game is paused on resume. Only an uncleared opening mission
        // resumed before battle index 2 skips the pause.
        if (Earth.User.IsEndTutorial())
        {
            // After the tutorial, a resume pauses the game, except early in an opening mission
            // that has not been cleared.
            if (!dungeonInfo.IsOpeningMission() || dungeonInfo.isCleared || resume.battleIndex >= 2)
            {
                Earth.BattleUI.Switch.Pause((int)partyNum, true); //復帰時に強制停止
            }
        }
        //戦闘中にリジュームした場合を除いてステータスをクリアしておく
        if (resume.battleTiming != SubResumeParty.Timing.PlayingBattle)
        {
            for (int i = 0; i < friend.Length; i++)
            {
                if (friend[i] != null)
                {
                    // Battle-only statuses are cleared unless the resume happened mid-battle.
                    friend[i].statusMng.ClearEndBattle();
                }
            }
        }
    }

    /// <summary>
    /// メインループ.
    /// </summary>
    protected IEnumerator CoroutineUpdate()
    {
        // Marks the party started before any waiting.
        m_hasStarted = true;
        // Turns on the sound manager's noGC flag for the mission and preloads battle sounds; both
        // are undone after the results.
        SoundMng.instance.noGC = true;
        SoundMng.instance.Preload(eSOUND_PRELOAD_KIND.BATTLE);

        // Ship missions hide the general ship objects and show only this mission's vehicle.
        if (dungeonInfo != null && dungeonInfo.IsVehicleShip())
        {
            SingletonMonoBehaviour<dbObjMap>.instance.SetDispShipObject(false);
            // The vehicle map is shown only if it exists.
            objMap map = SingletonMonoBehaviour<dbObjMap>.instance.Get(dungeonInfo.vehicleId);
            if (map != null)
            {
                map.SetDisp(true);
            }
        }

        // Initialisation must finish before sceneIndex is reset and any resume is applied, because
        // resume relies on members, background and scenes being loaded.
        yield return StartCoroutine(CoroutineInit());

        // Starts at -1 so the first increment in the loop selects scene 0.
        sceneIndex = -1;

        // Resume runs after init and after sceneIndex is reset, so it can set sceneIndex to its
        // saved point.
        if (SubResumeParty.instance.IsContinue())
        {
            yield return StartCoroutine(ResumeMission());
        }
        // Mission type sent to the script mission start; 0 when there is no dungeon.
        int mt = 0;
        if (dungeonInfo != null)
        {
            mt = (int)dungeonInfo.type;
        }

        // Sends the mission start to the scripts and waits if a script call was returned.
        LuaMng.LuaInfo lf = Earth.LuaEvent.Battle.SendMissionStart(mt);
        if (lf != null)
        {
            // Polls until the script reports finished.
            while (!lf.isFinish)
            {
                yield return null;
            }
        }
        //ポーズ解除されるのを待つ
        euiBattleWindow btlWindow;
        // Only when the battle window exists does the loop wait for pause and lock the buttons.
        if (Earth.BattleUI.Window.Get(partyNum, out btlWindow, true))
        {
            // Waits until pause is released, unless a retire was requested from the pause menu.
            while (btlWindow.switchUI.pause && !requireRetire)
            {
                yield return null;
            }

            btlWindow.CanTouchSkillButton(false); //落とす際の位置でスキルボタンを触れないように
            StopAllGauge();
        }


        //ミッション開始
        bool isBattleResume = SubResumeParty.instance.IsContinue() && SubResumeParty.instance.battleTiming == SubResumeParty.Timing.PlayingBattle;
        // A resume in the middle of a battle skips the fade in, so that battle continues from
        // where it stopped.
        if (!isBattleResume && m_fade != null)
        {
            m_fade.FadeIn(1f);
        }

        // Encounter session started for the current scene, kept so a leftover one can be stopped.
        IEnumerator cor_session = null;
        SubScene latestScene = null;
        SubScene beforeScene = null;

        // One scene per pass; a forced end or running out of scenes leaves the loop.
        while (!SingletonMonoBehaviour<SubPartyMng>.instance.m_isForceEnd)
        {
            //シーンの取得
            sceneIndex++;

            // The first pass reads scene 0, or the resume point set by ResumeMission.
            SubScene sceneNext = GetNextScene(sceneIndex);
            // No further scene means the mission has played through.
            if (sceneNext == null)
            {
                break;
            }

            // The previous scene, used below to decide whether a save is taken before this battle.
            beforeScene = latestScene;
            // beforeScene is kept so the pre-battle save can be skipped when the previous scene
            // was a MOVIE battle.
            SubScene sceneNow = latestScene = sceneNext;

            //リジュームデータの保存
            if (SubResumeParty.instance.IsContinue())
            {
                //戦闘中ならば再開する
                if (SubResumeParty.instance.battleTiming == SubResumeParty.Timing.PlayingBattle)
                {
                    // A mid-battle resume sets the clock to the scene's time, so the scene starts
                    // at once.
                    nowSpan = sceneNow.time;
                }
                // Ends the continue state at AfterBattle.
                SubResumeParty.instance.EndContinue(SubResumeParty.Timing.AfterBattle); // 戦闘終了
            }

            //エンカウント
            //戦闘してない場合
            if (SubResumeParty.instance.IsContinue() && (SubResumeParty.instance.battleTiming == SubResumeParty.Timing.AfterBattle || SubResumeParty.instance.battleTiming == SubResumeParty.Timing.PlayingBattle))
            {
                //戦闘中というのはリジュームしたときの情報のままバトルを開始させたい時にリセットできなくするためのフラグ
                SubBattle sceneBattle = sceneNow as SubBattle;
                // With resume data, battle enemies come from the stored progress details instead
                // of a new encounter session.
                if (sceneBattle != null)
                {
                    entityProgressDetails detail = SingletonMonoBehaviour<dbProgressDetails>.instance.Get(partyNum, sceneBattle.time);
                    if (detail != null)
                    {
                        // A mid-battle resume uses the saved enemy ids.
                        if (SubResumeParty.instance.IsResumeTiming(SubResumeParty.Timing.PlayingBattle))
                        {
                            sceneBattle.InitEnemies(detail, SubResumeParty.instance.enemiesId);
                        }
                        else
                        {
                            sceneBattle.Init(detail);
                        }
                        // Enemies are created once initialisation is done.
                        sceneBattle.CreateEnemys();
                    }
                }
                // A resumed treasure scene is initialised from its stored details.
                if (sceneNow is SubTreasure)
                {
                    entityProgressDetails detail = SingletonMonoBehaviour<dbProgressDetails>.instance.Get(partyNum, sceneNow.time);
                    if (detail != null)
                    {
                        sceneNow.Init(detail);
                    }
                    else
                    {
                        Debug.LogError("detail is Null!!");
                    }
                }
                //別処理
                SubResumeParty.instance.EndContinue(SubResumeParty.Timing.BeforeBattle); // ResumeもしくはEncountSessionで戦闘前データは保存済み
            }
            else
            {
                // Stops any leftover session coroutine before starting a new one, so two sessions
                // never run at once.
                CoroutineMng.Stop(cor_session);
                // Battle and treasure scenes start an encounter session that talks to the server.
                if (sceneNow.kind == SubScene.eKind.Battle || sceneNow.kind == SubScene.eKind.Treasure)
                {
                    // The session runs on the coroutine manager, not on this MonoBehaviour.
                    cor_session = EncountSession(sceneNow);
                    CoroutineMng.Start(cor_session);
                }
                if (sceneNow.kind == SubScene.eKind.Battle || sceneNow.kind == SubScene.eKind.Treasure)
                {
                    // isEncountSession is cleared when the session ends or leaves early.
                    while (isEncountSession)
                    {
                        yield return null;
                    }

                    //中断したおかげで有料回復薬を使って回復できないようにするため
                    if (beforeScene == null || beforeScene.kind != SubScene.eKind.Battle || beforeScene.logid != "MOVIE")
                    {
                        SaveResumeData(sceneIndex, SubResumeParty.Timing.BeforeBattle);
                    }
                }

                if (sceneNow.kind == SubScene.eKind.Battle && sceneNow.logid == "MOVIE")
                {
                    // A MOVIE battle always gets a pre-battle save, even directly after another
                    // MOVIE battle.
                    SaveResumeData(sceneIndex, SubResumeParty.Timing.BeforeBattle);
                }
            }

            //ロードスタート
            sceneNow.Load();

            // Waits for the scene to load.
            while (sceneNow != null)
            {
                //ロードが終わったかチェック
                if (sceneNow.IsLoaded())
                {
                    break;
                }
                yield return new WaitForEndOfFrame();
            }

            //update開始
            IEnumerator nowCor = null;
            if (sceneNow != null)
            {
                // The scene's own coroutine runs beside this loop and is stopped after the scene
                // ends.
                nowCor = sceneNow.CoroutineUpdate(this);
                // Started on this MonoBehaviour, so StopCoroutine below can stop it.
                StartCoroutine(nowCor);
            }

            //指定時間に到達するまで待つ
            while (sceneNow != null)
            {
                //向こうから時間を
                if (sceneNow.time <= GetTimeSpan())
                {
                    break;
                }

                // Advances the clock until it reaches the scene's time; a forced end also leaves
                // this wait.
                UpdateNowSpan();

                if (SingletonMonoBehaviour<SubPartyMng>.instance.m_isForceEnd)
                {
                    break;
                }
                yield return new WaitForEndOfFrame();
            }

            // 移動できなくなる.
            if (sceneNow != null)
            {
                // Treasure scenes keep the party walking; others stop walking and freeze the
                // clock.
                if (sceneNow.kind != SubScene.eKind.Treasure)
                {
                    // Also sets countUpNowSpan to false, so UpdateNowSpan stops advancing during
                    // the scene.
                    StopWalk();
                }
            }

            //今回実行予定のシーンの終了を待つ
            while (sceneNow != null)
            {
                //終了フラグがたっているならば抜ける
                if (sceneNow.GetEnd())
                {
                    break;
                }

                // Calls UpdateNowSpan each frame while waiting, though the clock stays still if
                // StopWalk froze it.
                UpdateNowSpan();

                if (SingletonMonoBehaviour<SubPartyMng>.instance.m_isForceEnd)
                {
                    break;
                }

                yield return new WaitForEndOfFrame();
            }

            //通常更新に戻す.
            SetUpdateFlag(true);

            // Travel on the nav user is pushed past its wait and time is refreshed after each
            // scene.
            navRouteUser navUser = SingletonMonoBehaviour<navMng>.instance.GetUser(1);
            // Runs only while the nav user is travelling.
            if (navUser != null && navUser.IsTravel())
            {
                // Clears the route event's wait state and forces a time update.
                navUser.Event.ForceOffWaitExecute();
                navUser.Event.ForceUpdateTime();
            }

            //リジュームデータの保存
            if (sceneNow.kind == SubScene.eKind.Battle || sceneNow.kind == SubScene.eKind.Treasure)
            {
                // Saves with the next scene's index, so a resume continues after this scene.
                SaveResumeData(sceneIndex + 1, SubResumeParty.Timing.AfterBattle);
            }

            // Stops the scene's coroutine once the scene is done.
            if (nowCor != null)
            {
                StopCoroutine(nowCor);
            }
        }

        //正常終了したらリジュームデータを削除
        if (!SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
        {
            // In single play the resume save is removed once every scene has ended normally. In
            // multiplayer it is removed only after the server goal or giveup call.
            DeleteResumeData();
        }

        //時間スケールが最後を越えるのを待つ
        if (!SingletonMonoBehaviour<SubPartyMng>.instance.m_isForceEnd)
        {
            while (true)
            {
                UpdateNowSpan();
                // Keeps advancing the clock until it passes timeTotal, so the progress bar reaches
                // its end before the results.
                if (GetTimeSpan() > timeTotal)
                {
                    break;
                }

                yield return new WaitForEndOfFrame();
            }
        }

        // Field missions pause environment sound once the scenes are over.
        if (EarthViewSwitch.instance.isMissionTypeField)
        {
            var user = navMng.instance.GetActiveUser();
            if (user != null)
            {
                user.PauseEnvironmentSound();
            }
        }

        //<start>ミッション終了処理

        //全部倒したりして終わった場合はリザルト
        LookupObj.SetTouchEnable(false);
        // Lookups are disabled and the BGM stops before the goal handling.
        SingletonMonoBehaviour<SoundMng>.instance.StopBGM();

        // Field missions put the terrain back to normal mode.
        if (dungeonInfo.IsFieldMission())
        {
            SingletonMonoBehaviour<TerrainUpdater>.instance.SwitchTerrainMode(new string[] {}, TerrainUpdater.TerrainMode.NORMAL, TerrainUpdater.TerrainMode.NORMAL);
        }

        // Goal submission repeats when a kick, a disconnect or a forced end sets retryGoal. The
        // next pass then takes the forced-end branch and gives up.
        bool retryGoal = true;
        while (retryGoal)
        {
            // Cleared at the top so only a new failure causes another pass.
            retryGoal = false;
            // A normal end submits a goal; a forced end gives up.
            if (!SingletonMonoBehaviour<SubPartyMng>.instance.m_isForceEnd)
            {
                // Maps each online user id to the ids of their characters that gain experience.
                Dictionary<string, List<long>> alive = new Dictionary<string, List<long>>();
                // Also sets isClearMission when any target counts as achieved.
                List<string> newClear = CheckMissionTarget();	// new(上書き用)
                // Single play: ids of non-support characters that gain experience.
                List<long>    aliveId = new List<long>();

                {
                    // User ids from alive, filled by the host just before sending the goal.
                    List<string> aliveCode = new List<string>();
                    // Distinct ids of enabled online players.
                    List<string> onlineId = new List<string>();
                    for (int i = 0; i < m_members.Count; i++)
                    {
                        if (m_members[i] != null)
                        {
                            entityMember m = SingletonMonoBehaviour<dbMember>.instance.GetMember(partyNum, m_members[i].order);
                            // In multiplayer only enabled human players count; NPCs are skipped.
                            if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
                            {
                                //マルチ時
                                if (m != null && !m.IsNpc())
                                {
                                    // Looks up the player by user id to check they are still
                                    // enabled.
                                    PlayerInfo pi = SingletonMonoBehaviour<MultiPlayMng>.instance.GetPlayer(m.userid);
                                    if (pi != null && pi.enable)
                                    {
                                        if (!onlineId.Contains(m.userid)) { onlineId.Add(m.userid); }
                                        // A user with two experience-gaining characters gets one
                                        // key with both character ids.
                                        if (m.IsAddExp())
                                        {
                                            if (!alive.ContainsKey(m.userid))
                                            {
                                                alive.Add(m.userid, new List<long>());
                                                alive[m.userid].Add(m.characterId);
                                            }
                                            else
                                            {
                                                alive[m.userid].Add(m.characterId);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Single play collects experience-gaining members that are not
                                // support characters.
                                if (m != null)
                                {
                                    if (m.IsAddExp())
                                    {
                                        // Support characters are left out of aliveId.
                                        if (!m.IsSupport())
                                        {
                                            aliveId.Add(m.characterId);
                                        }
                                    }
                                }

                            }
                        }
                    }

                    // Dungeon sessions use dungeon goal calls; other sessions use the field goal
                    // call.
                    SessionData_Mission session = svProgressMng.instance.sessionData;
                    if (session.isDungeon)
                    {
                        if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
                        {
                            PlayerInfo host = SingletonMonoBehaviour<MultiPlayMng>.instance.GetHostPlayer();
                            // The host sends nothing here; a child reports that it finished.
                            if (host != null && (host.userCode == SingletonMonoBehaviour<dbUser>.instance.GetUserCode()))
                            {
                            }
                            else
                            {
                                //ミッションを終了した事を通知(性能対策２）
                                session.API_ExplorationMultiGoalChild();
                            }
                            // All clients sync before the host sends the goal.
                            yield return CoroutineMng.Start(SingletonMonoBehaviour<SubPartyMng>.instance.connect.SyncWait());
                            // A kicked client does not submit; the retry pass goes down the
                            // forced-end branch.
                            if (SingletonMonoBehaviour<MultiPlayMng>.instance.bKick)
                            {
                                isClearMission = false;
                                retryGoal = true;
                                continue;
                            }
                            // Repeats the host step when host role moves to this client while
                            // waiting.
                            bool hostChanged = true;
                            while (hostChanged)
                            {
                                hostChanged = false;
                                //不正防止(簡易)
                                host = SingletonMonoBehaviour<MultiPlayMng>.instance.GetHostPlayer();
                                // Only the current host sends the goal; others just wait for the
                                // result.
                                if (host != null && (host.userCode == SingletonMonoBehaviour<dbUser>.instance.GetUserCode()))
                                {
                                    foreach (KeyValuePair<string, List<long>> Code in alive)
                                    {
                                        aliveCode.Add(Code.Key); //codeとIDリスト
                                    }
                                    // Unlike newClear, this takes every successful target without
                                    // checking dungeonInfo.AchievementFlag.
                                    List<string> multiTargetClear = new List<string>();
                                    for (int i = 0; i < resultData.GetMissionCompFlagCount(); i++)
                                    {
                                        if (resultData.GetSuccessFlag(i))
                                        {
                                            entityMissionTarget target = resultData.GetMissionTarget(i);
                                            if (target != null)
                                            {
                                                multiTargetClear.Add(target.id);
                                            }
                                        }
                                    }
                                    // Sends alive users, online users, cleared targets and
                                    // characters per user.
                                    session.API_ExplorationMultiGoal(aliveCode, onlineId, multiTargetClear, alive);
                                }

                                // Sets up goal member info and locks the pause menu before
                                // waiting.
                                Earth.Battle.LuaEvent.GoalMemberInfo.Setup();
                                Earth.BattleUI.PauseMenu.DontOpen = true;
                                // Waits for the goal response, watching for host changes and lost
                                // connections.
                                while (!session.isFinishExplorationDungeonGoal)
                                {
                                    //２重ポップアップ防止
                                    //マルチマルチで２回退出処理がついたため
                                    PlayerInfo nexthost = SingletonMonoBehaviour<MultiPlayMng>.instance.GetHostPlayer();
                                    // If this client has just become host while waiting, it leaves
                                    // the wait and resends the goal as the new host.
                                    if (host != null && nexthost != null && nexthost.userCode == SingletonMonoBehaviour<dbUser>.instance.GetUserCode() && nexthost.userCode != host.userCode)
                                    {
                                        // This client has become host, so the host step runs again
                                        // and it sends the goal.
                                        hostChanged = true;
                                        break;
                                    }
                                    // A lost multiplayer link or forced end shows the leave
                                    // dialog, drops the clear and retries as a giveup.
                                    if (!SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMultiConnect() || SingletonMonoBehaviour<SubPartyMng>.instance.m_isForceEnd)
                                    {
                                        Earth.Multi.Scene.OnMultiLeaveDialog((int)eMultiErrorCode.ENTERD); //突然の退出時の処理
                                        isClearMission = false;
                                        retryGoal = true;
                                        break;
                                    }
                                    yield return null;
                                }
                            }
                            if (retryGoal)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            // Single-play dungeon goal with aliveId and newly cleared targets.
                            session.API_ExplorationDungeonGoal(aliveId, newClear);
                            Earth.BattleUI.PauseMenu.DontOpen = true;
                            while (!session.isFinishExplorationDungeonGoal)
                            {
                                yield return null;
                            }
                        }

                        // Multiplayer then reports the mission goal with item totals and waits for
                        // the reward response.
                        if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
                        {
                            //ミッションを終了した事を通知(性能対策３）
                            List<Earth.Json.Item> item = AllDateileitem();
                            // Item totals come from AllDateileitem.
                            session.API_ExplorationMultiMissionGoal(SingletonMonoBehaviour<MultiPlayMng>.instance.sRoomName, item);
                            Earth.BattleUI.PauseMenu.DontOpen = true;
                            while (!session.isFinishExplorationMultiGetIncentive)
                            {
                                if (!SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMultiConnect() || SingletonMonoBehaviour<SubPartyMng>.instance.m_isForceEnd)
                                {
                                    Earth.Multi.Scene.OnMultiLeaveDialog((int)eMultiErrorCode.ENTERD); //突然の退出時の処理
                                    isClearMission = false;
                                    retryGoal = true;
                                    break;
                                }
                                yield return null;
                            }
                            if (retryGoal)
                            {
                                continue;
                            }
                            // Resume data is deleted only once the multiplayer reward response has
                            // arrived.
                            DeleteResumeData();
                        }
                    }
                    else
                    {
                        // Field goal; isVehicle is 1 when the nav user has a vehicle object.
                        nav.navRouteUser user = navMng.instance.GetUser((int)partyNum);
                        int isVehicle = user.vehicleObjectId == null ? 0 : 1; //略式
                        // Sends aliveId with the vehicle flag.
                        session.API_ExplorationFieldGoal(aliveId, isVehicle);
                        Earth.BattleUI.PauseMenu.DontOpen = true;
                        while (!session.isFinishExplorationFieldGoal)
                        {
                            yield return null;
                        }
                    }
                }

                // Clears the manager's multiplayer force-end flag after a normal goal.
                SingletonMonoBehaviour<SubPartyMng>.instance.m_isForceEndMulti = false;
            }
            else
            {
                // Forced end: sends the encounter end as a giveup in single play, then the giveup
                // call for the session type.
                SessionData_Mission session = svProgressMng.instance.sessionData;
                //二度目以降のGiveup時に動作するにはタイミング
                if (latestScene != null && !SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
                {
                    CallEndencounter(latestScene, true);
                }
                // Dungeon giveups differ between multiplayer and single play; field giveups use
                // one call.
                if (session.isDungeon)
                {
                    //ミッションを終了した事を通知(性能対策３）
                    if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
                    {
                        // A kicked client clears the kick flag and skips the host giveup.
                        if (SingletonMonoBehaviour<MultiPlayMng>.instance.bKick)
                        {
                            SingletonMonoBehaviour<MultiPlayMng>.instance.bKick = false;
                        }
                        else
                        {
                            PlayerInfo host = SingletonMonoBehaviour<MultiPlayMng>.instance.GetHostPlayer();
                            // Only the host sends the multiplayer giveup and waits for it.
                            if (host != null && (host.userCode == SingletonMonoBehaviour<dbUser>.instance.GetUserCode()))
                            {
                                session.API_ExplorationMultiGiveup();
                                while (!session.isFinishExplorationMultiGiveup)
                                {
                                    yield return null;
                                }
                            }
                        }
                        // Every client then sends the mission giveup with its item totals.
                        List<Earth.Json.Item> item = AllDateileitem();
                        session.API_ExplorationMultiMissionGiveup(SingletonMonoBehaviour<MultiPlayMng>.instance.sRoomName, item);
                        while (!session.isFinishExplorationDungeonGiveup)
                        {
                            yield return null;
                        }
                        DeleteResumeData();
                    }
                    else
                    {
                        // Single-play dungeon giveup.
                        session.API_ExplorationDungeonGiveup();
                        while (!session.isFinishExplorationDungeonGiveup)
                        {
                            yield return null;
                        }
                    }
                }
                else
                {
                    // Field giveup.
                    session.API_ExplorationFieldGiveup();
                    while (!session.isFinishExplorationFieldGiveup)
                    {
                        yield return null;
                    }
                }
                
                // Dungeons marked to come back run BeBack after a giveup.
                if (dungeonInfo != null && dungeonInfo.isBeBack)
                {
                    dungeonInfo.BeBack();
                }
            }
        }

        //コントローラー終了.
        SubPartyUI.ComebackNoUseItem((int)partyNum);

        // Opens results for a normal end and sets isResult.
        EndMission();

        // EndResultCallback clears isResult when the result screen closes.
        while (isResult)
        {
            yield return new WaitForEndOfFrame();
        }

        // Cleared targets get their own window, closed through EndMissionTargetWindow.
        if (isClearMission)
        {
            isMissionTarget = true;
            // The window was loaded in EndMission, so it only needs to open here.
            Earth.BattleUI.ResultTarget.Open();
            while (isMissionTarget)
            {
                yield return new WaitForEndOfFrame();
            }
        }

        //フレンド申請かどうかの処理.

        if (!SingletonMonoBehaviour<SubPartyMng>.instance.m_isForceEnd)
        {
            // In multiplayer every normal end offers first contact with the other players.
            if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
            {
                isFriendRequest = true;
                // EndFriendRequest clears the flag when the window closes.
                Earth.BattleUI.ResultFirstContact.Open(this.EndFriendRequest);
                while (isFriendRequest)
                {
                    yield return new WaitForEndOfFrame();
                }

            }
            else
            {
                // In single play the member in the last slot may carry a friend request.
                entityMember m = SingletonMonoBehaviour<dbMember>.instance.GetMember(partyNum, GAMEDEFINE.PARTY_MEMBER_MAX);
                if (m != null)
                {
                    // The friend window appears only when that member asks for it.
                    if (m.friendReq)
                    {
                        isFriendRequest = true;
                        Earth.BattleUI.ResultFriend.Open(this.EndFriendRequest);
                        while (isFriendRequest)
                        {
                            yield return new WaitForEndOfFrame();
                        }
                    }
                    // The exploration history records this member's user with the current Unix
                    // time.
                    SingletonMonoBehaviour<dbUser>.instance.GetUser().UpdateExplorationHistory(m.userid, (EarthUtil.NowUnixTime()));
                }
            }
        }

        //<end>ミッション終了処理.

        SoundMng.instance.noGC = false;
        // Pops back to the previous BGM and plays it.
        SoundMng.instance.PopBGM(SoundMng.instance.CheckPlayingBGMTag("bgmEARTH"));
        SoundMng.instance.PlayBGM();

        //終了後の演出.
        for (int i = 0; i < friend.Length; i++)
        {
            // Each member by order from 1 goes back to Idle; one pass per friend slot.
            if (GetMember(i + 1) != null)
            {
                GetMember(i + 1).PlayAnim(SubModelAnimator.eTag.Idle, false, false);
            }
        }
        // Four avatar slots get their animation speed reset to 1.
        for (var i=0; i<4; i++)
        {
            var avatar = SingletonMonoBehaviour<AvatarMng>.instance.GetAvatar(i);
            if (avatar != null)
            {
                // Animation speed goes back to normal for each avatar body.
                AnimationUtil.SetSpeed(avatar.GetBodyObject(), 1.0f);
            }
        }

        //バトルスピードを元に戻す。
        SingletonMonoBehaviour<SubPartyMng>.instance.SetBattleSpeed(1.0f);

        //AIフラグを消す.
        SingletonMonoBehaviour<SubPartyMng>.instance.SetBattleAIFlag((int)partyNum, false);

        //戦闘フラグを消す.
        SingletonMonoBehaviour<SubPartyMng>.instance.isBattle = false;
        // Unloads the battle sounds preloaded at the start.
        SoundMng.instance.PreloadUnload(eSOUND_PRELOAD_KIND.BATTLE);

        // Fades are disabled so they stop affecting the camera after the mission.
        if (m_fade != null)
        {
            m_fade.enabled = false;
        }

        if (m_fadeDungeon != null)
        {
            m_fadeDungeon.enabled = false;
        }

        if (m_spot != null)
        {
            m_spot.Hide();
        }

        // Asks for the friend list before the party closes.
        euiSceneMng.instance.PreRequestFriendList(false);

        // Waits until quest processing has finished.
        while (QuestMng.instance.IsWorking())
        {
            yield return null;
        }

        // A vehicle the field user is not riding is returned.
        if (EarthViewSwitch.instance.isMissionTypeField && dungeonInfo.IsVehicle())
        {
            nav.navRouteUser user = navMng.instance.GetActiveUser();
            if (user != null && !user.isRide)
            {
                navUtil.ReturnVehicle(dungeonInfo.vehicleId);
            }
        }

        // The general ship objects are shown again.
        if (dungeonInfo.IsVehicleShip())
        {
            SingletonMonoBehaviour<dbObjMap>.instance.SetDispShipObject(true);
        }

        // Clears other players' data from the user database.
        dbUser.instance.ClearOthersData();

        // A multiplayer force end sets the mission force-end flag and updates the progress
        // manager.
        if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti() && SingletonMonoBehaviour<SubPartyMng>.instance.m_isForceEndMulti)
        {
            SingletonMonoBehaviour<SubPartyMng>.instance.m_isForceEndMission = true;
            SingletonMonoBehaviour<svProgressMng>.instance.Update();
        }

        // A full collection runs before closing, after the battle sound and effects have been
        // released.
        SystemUtil.RunFullGC();

        // Close removes the party from the manager; the coroutine ends after its frame wait.
        yield return Close();
    }

    /// <summary>
    /// レベルアップ中は音を止めていたの解除.
    /// </summary>
    public void onFinishLevelup()
    {
        //レベルアップ画面終了後はフィールドBGMでプレイ中
        SingletonMonoBehaviour<SoundMng>.instance.PlayBGM();
    }

    /// <summary>
    /// 退避画面の動作にあたって、ミッション終了する必要がある時.
    /// </summary>
    private void onPauseMenuAction(bool flag)
    {
        // Registered as the pause menu's retire callback; only true acts.
        if (flag)
        {
            // Lets the main loop leave its pause wait, then flags the mission to end.
            requireRetire = true;
            RetireDungeon();
        }
    }

    /// <summary>
    /// 移動中にフラグをセット
    /// </summary>
    public void PlayWalk()
    {
        // Walking and advancing the clock start together.
        isWalking = true;
        // The clock advances again through UpdateNowSpan.
        SetUpdateFlag(true);
    }

    /// <summary>
    /// 移動中のフラグを消去
    /// </summary>
    public void StopWalk()
    {
        // Stops walking and freezes the clock until PlayWalk or SetUpdateFlag(true).
        isWalking = false;
        // Stops the mission clock.
        SetUpdateFlag(false);
    }
    
    /// <summary>
    /// ミッションターゲットの達成状況の検出.
    /// </summary>
    private List<string> CheckMissionTarget()
    {
        // Runs the team, equipment, clear and reward checks, then lists targets both successful
        // and allowed by the dungeon.
        List<string> newClear = new List<string>();
        //エリア制圧中はNPC除外
        resultData.CheckTeamMission(GetMemberCount());
        // Equipment and clear checks follow the team check.
        resultData.CheckEquipMission();
        resultData.CheckClearMission();

        Dictionary<string, object> troRet;
        // Rewards are read for this party; when found, each treasure item and a rare drop feed
        // reward targets.
        if (Earth.Battle.CurrentMission.TryGetRewards((int)partyNum, out troRet, true, false))
        {
            // Assumes the rewards dictionary holds treasureItems as a list of items.
            List<infoItem2> items = troRet["treasureItems"] as List<infoItem2>;
            for (int m = 0; m < items.Count; m++)
            {
                resultData.CheckRewardMission(eMIT_Item.Rare, items[m].itemId);
            }
            if ((bool)troRet["isRareDrop"])
            {
                resultData.CheckRewardMission(eMIT_Item.rare_drop, string.Empty);
            }
        }

        // Targets are indexed the same way in resultData and dungeonInfo.
        for (int i = 0; i < resultData.GetMissionCompFlagCount(); i++)
        {
            //成功
            if (resultData.GetSuccessFlag(i) && dungeonInfo.AchievementFlag(i))
            {
                // Any achieved target marks the mission as cleared.
                isClearMission = true;
                entityMissionTarget mt = resultData.GetMissionTarget(i);
                if (mt != null)
                {
                    newClear.Add(mt.id);
                }
            }
        }
        return newClear;
    }

    /// <summary>
    /// ミッション終了.
    /// </summary>
    private void EndMission()
    {
        // Marks the mission as over and closes open detail popups.
        isAfterMission = true;
        // Skill and item detail popups close first.
        Earth.BattleUI.Window.CloseSkillDetailPopup();
        Earth.BattleUI.Window.CloseItemDetailPopup();
        // The pause menu stays locked from here on.
        Earth.BattleUI.PauseMenu.DontOpen = true;
        // A normal end opens results; a forced end skips them.
        if (!SingletonMonoBehaviour<SubPartyMng>.instance.m_isForceEnd)
        {
            // The main loop waits on this until EndResultCallback.
            isResult = true;
            SubPartyUI.SlideInProgressBar(partyNum);
            SubPartyUI.SetResultMode(partyNum);
            // Opens the results with EndResultCallback as the close hook.
            Earth.BattleUI.Result.Open((int)partyNum, this.EndResultCallback);

            if (isClearMission)
            {
                // Loads the target window ahead of time for a cleared mission.
                Earth.BattleUI.ResultTarget.Load(dungeonInfo, this.EndMissionTargetWindow);
            }
        }
        else
        {
            // A forced end has no result screen, so nothing waits.
            isResult = false;
        }

        // Field missions end travel as goal or user cancel.
        if (EarthViewSwitch.instance.isMissionTypeField)
        {
            if (!SingletonMonoBehaviour<SubPartyMng>.instance.m_isForceEnd)
            {
                // A goal passes the boss battle flag.
                navMng.instance.GoalTravel((int)partyNum, navMng.FinishType.Goal, null, isBossBattle);
            }
            else
            {
                // A cancel passes false for the boss flag.
                navMng.instance.GoalTravel((int)partyNum, navMng.FinishType.UserCancel, null, false);
            }
        }

        // Asks the scene manager to log in again at mission end.
        euiSceneMng.instance.RequestLogin();
    }

    //--------------------------------------------------
    // エンカウント.
    //--------------------------------------------------

    /// <summary>
    /// エンカウント.
    /// </summary>
    public IEnumerator EncountSession(SubScene sceneNext)
    {
        // Cleared at every exit, so the main loop stops waiting.
        isEncountSession = true;
        // No session, or a resumed mission, creates nothing here.
        SessionData_Mission session = svProgressMng.instance.sessionData;
        if (session != null)
        {
            // Resumed missions skip the encounter request.
            if (!SubResumeParty.instance.IsContinue())
            {
                if (session.isDungeon)
                {
                    // Dungeon battles ask the server to begin the encounter before the enemies are
                    // built.
                    if (sceneNext.kind == SubScene.eKind.Battle)
                    {
                        SubBattle sceneBattle = sceneNext as SubBattle;
                        // The battle's details are found by party and scene time.
                        entityProgressDetails detail = SingletonMonoBehaviour<dbProgressDetails>.instance.Get((int)partyNum, sceneBattle.time);
                        if (detail != null)
                        {
                            //リジュームデータ更新
                            SaveResumeData(sceneIndex, SubResumeParty.Timing.BeforeBattle, false); //戦闘前
                            // Same pattern as the end-of-encounter path: encounterNo is raised by
                            // one and status set to 0 only for the encoded payload, then restored,
                            // so the live resume state is left unchanged.
                            SubResumeParty.instance.detailId = detail.timespan; //detailIDを挿入
                            SubResumeParty.instance.encounterStatus = 0;
                            SubResumeParty.instance.encounterNo++;
                            string resumeData = SubResumeParty.instance.ToBase64();	//Base64データを一時変数に
                            SubResumeParty.instance.encounterStatus = session.encounterStatus;
                            SubResumeParty.instance.encounterNo--;

                            // In multiplayer the host sends the begin request after a sync, while
                            // a child asks first and then syncs.
                            if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
                            {
                                // Repeats the request step if this client becomes host mid-wait.
                                bool hostChanged = true;
                                while (hostChanged)
                                {
                                    hostChanged = false;
                                    //ホストが送信し、ゲストが受取
                                    PlayerInfo host = SingletonMonoBehaviour<MultiPlayMng>.instance.GetHostPlayer();
                                    // Host branch: sync, then send the begin request with the
                                    // payload.
                                    if (host != null && (host.userCode == SingletonMonoBehaviour<dbUser>.instance.GetUserCode()))
                                    {
                                        // The host waits for all clients before sending.
                                        yield return CoroutineMng.Start(SingletonMonoBehaviour<SubPartyMng>.instance.connect.SyncWait());
                                        session.API_ExplorationMultiBeginencounter(detail.type, resumeData);
                                    }
                                    else
                                    {
                                        // The child sends its own begin request first, then syncs.
                                        session.API_ExplorationMultiBeginencounterChild();
                                        yield return CoroutineMng.Start(SingletonMonoBehaviour<SubPartyMng>.instance.connect.SyncWait());
                                    }
                                    // If the begin-encounter response has not arrived after 10
                                    // seconds, the request is sent again and the timer is reset.
                                    float requestTime = Time.time;
                                    // Waits for the begin response.
                                    while (!session.isFinishExplorationDungeonBeginencounter)
                                    {
                                        // Leaving multiplayer or being kicked ends the session
                                        // without building enemies.
                                        if (!SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti() || SingletonMonoBehaviour<MultiPlayMng>.instance.bKick)
                                        {
                                            isEncountSession = false;
                                            yield break;
                                        }
                                        //途中で抜けると発生する。
                                        //マルチプレイで戦闘にはいった直後，ホストが抜けた際、ホスト移行判定に失敗する
                                        PlayerInfo nexthost = SingletonMonoBehaviour<MultiPlayMng>.instance.GetHostPlayer();
                                        // Same host-change check as the goal step.
                                        if (host != null && nexthost != null && nexthost.userCode == SingletonMonoBehaviour<dbUser>.instance.GetUserCode() && nexthost.userCode != host.userCode)
                                        {
                                            hostChanged = true;
                                            break;
                                        }

                                        if (Time.time >= requestTime + 10f) // 通信失敗ケア
                                        {
                                            // Resends the begin request.
                                            session.ExplorationMultiBeginencounterRequest();
                                            requestTime = Time.time;
                                        }

                                        yield return null;
                                    }
                                }
                                // One more sync after the response, so all clients build enemies
                                // together.
                                yield return CoroutineMng.Start(SingletonMonoBehaviour<SubPartyMng>.instance.connect.SyncWait());
                            }
                            else
                            {
                                //シングル
                                session.API_ExplorationDungeonBeginencounter(detail.type, resumeData, detail.eventid == "b");
                                // Single play sends the payload and boss flag and waits.
                                while (!session.isFinishExplorationDungeonBeginencounter)
                                {
                                    yield return null;
                                }
                            }

                            //BOSS戦は指定のidを投げる。返信で来るデータは捨て
                            if (detail.eventid != "b")
                            {
                                // Non-boss battles take the team id from the server response.
                                detail.enemyTeamId = session.commDungeonBattleData.teamId;

                                // Enemy ids come from the team when it exists in the encounter
                                // database.
                                entityEncounterEnemy encount = dbEncounterEnemy.instance.Get(detail.enemyTeamId);
                                if (encount != null)
                                {
                                    //データ反映は上書きする
                                    detail.enemyid1 = encount.enemy1;
                                    detail.enemyid2 = encount.enemy2;
                                    detail.enemyid3 = encount.enemy3;
                                }
                            }

                            // The battle is initialised from the details, then enemies are
                            // created.
                            sceneBattle.Init(detail);
                            sceneBattle.CreateEnemys();

                            // The camera size depends on the three enemy ids.
                            ePosType type = SubPartyData.GetCameraPosType(detail.enemyid1, detail.enemyid2, detail.enemyid3, 1);
                            SetCameraPos(type);
                            // The type is set a second time with 0.5 for every smoothing time,
                            // replacing the defaults of SetCameraPos.
                            m_camScript.SetPosType(type, 0.5f, 0.5f, 0.5f);
                        }
                    }
                    else if (sceneNext.kind == SubScene.eKind.Treasure)
                    {
                        // Treasure uses the same save, payload and begin steps as battle, without
                        // host-change handling.
                        SubTreasure sceneTreasure = sceneNext as SubTreasure;
                        entityProgressDetails detail = SingletonMonoBehaviour<dbProgressDetails>.instance.Get((int)partyNum, sceneTreasure.time);
                        if (detail != null)
                        {
                            // リジュームデータ更新
                            SaveResumeData(sceneIndex, SubResumeParty.Timing.BeforeBattle, false); //戦闘前
                            SubResumeParty.instance.detailId = detail.timespan; //detailIDを挿入
                            SubResumeParty.instance.encounterStatus = 0;
                            SubResumeParty.instance.encounterNo++;
                            string resumeData = SubResumeParty.instance.ToBase64();	//Base64データを一時変数に
                            SubResumeParty.instance.encounterStatus = session.encounterStatus;
                            SubResumeParty.instance.encounterNo--;
                            // Multiplayer syncs first, then the host sends and the child asks.
                            if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti())
                            {
                                // All clients sync before the begin request.
                                yield return CoroutineMng.Start(SingletonMonoBehaviour<SubPartyMng>.instance.connect.SyncWait());
                                //ホストが送信し、ゲストが受取
                                PlayerInfo host = SingletonMonoBehaviour<MultiPlayMng>.instance.GetHostPlayer();
                                if (host != null && (host.userCode == SingletonMonoBehaviour<dbUser>.instance.GetUserCode()))
                                {
                                    session.API_ExplorationMultiBeginencounter(detail.type, resumeData);
                                }
                                else
                                {
                                    session.API_ExplorationMultiBeginencounterChild();
                                }
                                // Leaving multiplayer or being kicked ends the wait early.
                                while (!session.isFinishExplorationDungeonBeginencounter)
                                {
                                    if (!SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti() || SingletonMonoBehaviour<MultiPlayMng>.instance.bKick)
                                    {
                                        isEncountSession = false;
                                        yield break;
                                    }
                                    yield return null;
                                }
                            }
                            else
                            {
                                //シングル
                                session.API_ExplorationDungeonBeginencounter(detail.type, resumeData, detail.eventid == "b");
                                while (!session.isFinishExplorationDungeonBeginencounter)
                                {
                                    yield return null;
                                }
                            }

                            // The treasure details take the team id and battle data from the
                            // response.
                            detail.enemyTeamId = session.commDungeonBattleData.teamId;
                            // The whole battle data is stored in the details for the treasure
                            // scene.
                            detail.commDungeonData = session.commDungeonBattleData;
                            sceneTreasure.Init(detail);
                        }
                    }
                }
                else
                {
                    // Field battles only create enemies.
                    SubBattle sceneBattle = sceneNext as SubBattle;
                    if (sceneBattle != null)
                    {
                        sceneBattle.CreateEnemys();
                    }
                }
            }
        }

        // Reached when the session finishes normally.
        isEncountSession = false;
    }

    /// <summary>
    /// ドロップ取得アイテムを集計
    /// </summary>
    public List<Earth.Json.Item> AllDateileitem()
    {
        // Counts item uses from battle logs for items in the baggage.
        List<infoItem> list = null;
        List<Earth.Json.Item> listItem = new List<Earth.Json.Item>();

        //個数カウンター
        Dictionary<string, int> Items = new Dictionary<string, int>();
        // Every baggage item starts at 0, so unused items are still reported.
        entityProgress entityProgress = dbProgress.instance.Get(partyNum);
        if (entityProgress != null)
        {
            if (entityProgress.baggageItems != null)
            {
                foreach (KeyValuePair<string, infoItem> item in entityProgress.baggageItems)
                {
                    // Dictionary.Add throws on a duplicate key; baggageItems is a dictionary, so
                    // its keys are distinct.
                    Items.Add(item.Key, 0);
                }
            }
        }

        // Only battle log entries contribute uses.
        List<entityProgressDetails> progressDetailsList = dbProgressDetails.instance.Get(partyNum);
        if (progressDetailsList != null)
        {
            for (int i = 0, max = progressDetailsList.Count; i < max; ++i)
            {
                entityProgressDetails tempEntity = progressDetailsList[i];
                if (tempEntity != null)
                {
                    // Non-battle entries are skipped.
                    if (tempEntity.type == (int)eLOG_TYPE.BATTLE)
                    {
                        // Each battle entry's item use list is read.
                        list = tempEntity.UseItemToList();
                        if (list != null)
                        {
                            for (int j = 0, maxJ = list.Count; j < maxJ; ++j)
                            {
                                // Only items already in the baggage are counted. Counts start at 0
                                // and add the uses from battle logs.
                                if (!Items.ContainsKey(list[j].mItem.id))
                                {
                                    continue;
                                }
                                Items[list[j].mItem.id] += list[j].num;
                            }
                        }
                    }
                }
            }

            if (Items.Count > 0)
            {
                foreach (KeyValuePair<string, int> item in Items)
                {
                    // Example: baggage with a potion and an ether, logs using the potion twice and
                    // once, gives potion 3 and ether 0.
                    listItem.Add(new Earth.Json.Item(item.Key, item.Value));
                }
            }
        }
        // Returns an empty list when there are no progress details.
        return listItem;
    }

    /// <summary>
    /// リザルト終了通知.
    /// </summary>
    public void EndResultCallback()
    {
        // A dungeon never cleared gets notice 2 after the results.
        if (dungeonInfo.clear_count == 0)
        {
            dungeonInfo.AddNotice(2);
        }
        // Lets the main loop move past the result wait.
        isResult = false;
    }

    /// <summary>
    /// ミッションターゲット終了通知.
    /// </summary>
    public void EndMissionTargetWindow()
    {
        // Lets the main loop move past the target window.
        isMissionTarget = false;
    }

    /// <summary>
    /// フレンド申請終了通知.
    /// </summary>
    public void EndFriendRequest()
    {
        // Lets the main loop move past the friend window.
        isFriendRequest = false;
    }

    //--------------------------------------------------
    // 更新.
    //--------------------------------------------------

    /// <summary>
    /// 管理用関数
    /// </summary>
    public void Update()
    {
        // Unity calls Update every frame. Unit loading runs before the scene updaters.
        if (unitLoader != null)
        {
            unitLoader();
        }
        // sceneUpdater holds camera effect updaters added and removed by the camera methods.
        if (sceneUpdater != null)
        {
            sceneUpdater();
        }
    }

    /// <summary>
    /// 戦闘用ポジション.
    /// </summary>
    public void SetBattlePosition(bool isBoss)
    {
        // Switches to battle mode and snaps the camera, background and members to battle
        // positions.
        SingletonMonoBehaviour<SubPartyMng>.instance.SetBattleMode(eBattleMode.Battle);
        //カメラデフォルト.
        m_camScript.SetPosType(m_camScript.GetPosType(), 0.0f, 0.0f, 0.0f);

        // The background switches to battle mode, with boss handling when flagged.
        m_bg.ChangeBG(eBattleMode.Battle, isBoss);
        // Members are placed by their order from 1, skipping missing or unfinished ones.
        for(int i=1; i<=GAMEDEFINE.PARTY_MEMBER_MAX; i++)
        {
            SubChara user = GetMember(i);
            // Only set-up members are moved.
            if (user == null || !user.isEndSetup)
            {
                continue;
            }
            // The yaw comes from the manager's position data; other rotation is kept.
            user.ChangeDefaultRot(user.defaultRot.x, SingletonMonoBehaviour<SubPartyMng>.instance.GetPosData().playerRotY, user.defaultRot.z);
            // Slot i gives position i, so dead members keep their places in battle.
            user.defaultPos = SingletonMonoBehaviour<SubPartyMng>.instance.GetPosition(i);
            // Zero time means an instant move.
            user.GotoTargetPointTime(user.defaultPos, 0.0f);
        }
    }

    /// <summary>
    /// 移動用ポジション.
    /// </summary>
    public void SetWalkPosition()
    {
        // Switches back to walk mode, snapping the camera and background.
        SingletonMonoBehaviour<SubPartyMng>.instance.SetBattleMode(eBattleMode.Walk);
        //カメラデフォルト.
        m_camScript.SetPosType(m_camScript.GetPosType(), 0.0f, 0.0f, 0.0f);

        // The background goes back to walk mode without boss handling.
        m_bg.ChangeBG(eBattleMode.Walk, false);

        // Dead members placed so far.
        int deadCount = 0;
        for (int i=1; i<=GAMEDEFINE.PARTY_MEMBER_MAX; i++)
        {
            SubChara user = GetMember(i);
            if(user == null || !user.isEndSetup)
            {
                continue;
            }
            // Uses the same reordering rule as resume: dead members fill positions from
            // PARTY_MEMBER_MAX downward, and living ones shift forward.
            int order = i - deadCount;
            if(user.IsDead())
            {
                // Example with 4 slots where member 1 is dead: member 1 goes to slot 4, then
                // members 2, 3 and 4 go to slots 1, 2 and 3.
                order = GAMEDEFINE.PARTY_MEMBER_MAX - deadCount;
                deadCount++;
            }
            user.ChangeDefaultRot(user.defaultRot.x, SingletonMonoBehaviour<SubPartyMng>.instance.GetPosData().playerRotY, user.defaultRot.z);
            // Members move at once to their new slots.
            user.defaultPos = SingletonMonoBehaviour<SubPartyMng>.instance.GetPosition(order);
            user.GotoTargetPointTime(user.defaultPos, 0.0f);
        }
        // Gauges stop while walking.
        StopAllGauge();
    }

	/// <summary>
	/// カメラ演出更新.
	/// </summary>
	public void CameraDirectionUpdater()
	{
		//カメラの演出
		CameraDirection();
	}


    /// <summary>
    /// 倍率を確認して倍率をなくしてしまう、カメラ演出
    /// Default倍率を使っているとき専用、共用するのは危険
    /// </summary>
    public void AppearDefaultUpdater()
    {
        // Counts down with the battle delta time. When the 0.25 s set by StartCameraDirection runs
        // out, the default camera effect ends and this updater removes itself.
        camDirectCount -= EarthUtil.GetBattleDeltaTime();
        if (camDirectCount <= 0)
        {
            EndCameraDirection();
            sceneUpdater -= this.AppearDefaultUpdater;
        }
    }

	/// <summary>
	/// カメラ演出開始.
	/// </summary>
	public void StartCameraDirection(Vector3 targetPos, SubCameraDirection.eCAMERA_KIND camKind)
	{
        // Boss appearance is tracked so EndCameraDirection knows which camera reset to use.
        isBossDirection = camKind == SubCameraDirection.eCAMERA_KIND.AppearBoss;
		// Boss and event effects cut the camera position and run the effect component each frame.
		if (isBossDirection)
		{
			// Cuts the camera position so the effect controls the camera.
			m_camScript.SetCutPosFlag(true);
			// EndCameraDirection runs when the boss effect ends.
			subCamDirect.SetDirectEndCb(EndCameraDirection);
			subCamDirect.StartDirection(targetPos, camKind);
			// Removing the updater before adding it again keeps the delegate to a single copy when
			// the same effect starts repeatedly.
			sceneUpdater -= this.CameraDirectionUpdater;
			// Adds the per-frame updater that hands the camera to the effect component.
			sceneUpdater += this.CameraDirectionUpdater;
			// The effect sets the field of view on the party camera.
			subCamDirect.SetFov(m_camera.camera);
		}
        else if (camKind == SubCameraDirection.eCAMERA_KIND.AppearDefault)
        {
            // The default effect snaps the camera and applies the 4.0 field-of-view change.
            m_camScript.SetPosType(m_camScript.GetPosType(), 0.0f, 0.0f, 0.0f);//倍率用.
            // AppearDefaultUpdater ends this effect after 0.25 seconds.
            m_camScript.SetFov(4.0f);//カメラの倍率変更用.
            // The countdown length for the default effect.
            camDirectCount = 0.25f;
            sceneUpdater -= this.AppearDefaultUpdater;
            sceneUpdater += this.AppearDefaultUpdater;
        }
		else if (camKind == SubCameraDirection.eCAMERA_KIND.ClearDungeon)
		{
			// Dungeon clear uses the same setup, but its end hook only removes the updater.
			m_camScript.SetCutPosFlag(true);
			// The clear end hook only removes the updater, leaving the camera and gauges as they
			// are.
			subCamDirect.SetDirectEndCb(EndClearCameraDirectionCB);
			subCamDirect.StartDirection(targetPos, camKind);
            sceneUpdater -= this.CameraDirectionUpdater;
            sceneUpdater += this.CameraDirectionUpdater;
			subCamDirect.SetFov(m_camera.camera);
		}
		else if (camKind == SubCameraDirection.eCAMERA_KIND.CameraEvent)
		{
			// Camera events end through EndEventCameraDirection.
			m_camScript.SetCutPosFlag(true);
			// The event end hook restores the camera and restarts the gauges.
			subCamDirect.SetDirectEndCb(EndEventCameraDirection);
			subCamDirect.StartDirection(targetPos, camKind);
			sceneUpdater -= this.CameraDirectionUpdater;
			sceneUpdater += this.CameraDirectionUpdater;
			subCamDirect.SetFov(m_camera.camera);
		}
	}

	/// <summary>
	/// Replaces any earlier hook; null removes it.
	/// </summary>
	public void SetEndCameraDirectionCallBack(EndCameraDirectionCallBack cb)
	{
		ECDCallBack = cb;
	}

	/// <summary>
	/// カメラ演出終了.
	/// </summary>
	public void EndCameraDirection()
	{
		// After a boss effect, the cut flag is lifted and the camera returns to its type without
		// smoothing.
		if (isBossDirection)
		{
			// Hands the camera back from the effect.
			m_camScript.SetCutPosFlag(false);
			m_camScript.SetPosType(m_camScript.GetPosType(), false);
		}
		else
		{
            // Other effects smooth back over 0.5.
            float val = 0.5f;
            m_camScript.SetPosType(m_camScript.GetPosType(), val, val, val);
		}
        //スキルゲージに反映する
        PlayAllGauge();
        // The optional hook runs after the gauges have restarted.
        if (ECDCallBack != null)
        {
            ECDCallBack();
        }
		// Removing a delegate that is not present leaves sceneUpdater unchanged.
		sceneUpdater -= this.CameraDirectionUpdater;
    }

	public void EndClearCameraDirectionCB()
	{
		// Stops the per-frame camera updates only.
		sceneUpdater -= this.CameraDirectionUpdater;
	}
	public void EndEventCameraDirection()
	{
		// Same restore as the boss case, followed by the gauge start.
		m_camScript.SetCutPosFlag(false);
		m_camScript.SetPosType(m_camScript.GetPosType(), false);
		// Gauges and the script battle start are sent after the event.
		PlayAllGauge();
		sceneUpdater -= this.CameraDirectionUpdater;
	}


    
    /// <summary>
    /// カメラ演出.
    /// </summary>
	public void CameraDirection()
	{
		// Passes the party camera and the camera type as an int to the effect every frame.
		subCamDirect.SetCamera(m_camera.camera, (int)m_camScript.GetPosType());
	}

    /// <summary>
    /// スキルゲージを有効にするか
    /// </summary>
    public void SetPlayAllGaugeEnable(bool enable)
    {
        // Changes only whether PlayAllGauge starts the UI gauges.
        enablePlayAllGauge = enable;
    }
    public void PlayAllGaugeImpl()
    {
        // Starts this party's gauge UI.
        SubPartyUI.OnBattleStart(partyNum);
    }

    /// <summary>
    /// 戦闘開始と同時にスキルゲージを有効.
    /// </summary>
    public void PlayAllGauge()
    {
        // The gauges start only while enabled.
        if (enablePlayAllGauge)
        {
            PlayAllGaugeImpl();
        }
		// The battle start is sent to the scripts even when gauges have been disabled.
		Earth.LuaEvent.Battle.SendBattleStart(isBossBattle);
    }

    /// <summary>
    /// すべてのスキルゲージを無効化.
    /// </summary>
    public void StopAllGauge()
    {
        // Stops the gauge UI for this party.
        SubPartyUI.OnBattleEnd(partyNum);
    }


    /// <summary>
    /// アバターを前面に描画.
    /// </summary>
    public void ChangeForeAvatar()
    {
        // Null members are skipped.
        for (var i=0; i<m_members.Count; i++)
        {
            if (m_members[i] != null)
            {
                m_members[i].ChangeForeAvatar();
            }
        }
    }

    /// <summary>
    /// ダミーモードを前面に描画.
    /// </summary>
	public void ChangeForeDummy()
	{
		// Null members are skipped.
		for (var i=0; i<m_members.Count; i++)
		{
			if (m_members[i] != null)
			{
				m_members[i].ChangeForeDummy();
			}
		}
        // The avatar manager is also switched to field display.
        SingletonMonoBehaviour<AvatarMng>.instance.ChangeDispMode(AvatarModel.DispMode.Field);
    }

    /// <summary>
    /// ダンジョン強制終了.
    /// </summary>
    public void RetireDungeon()
    {
        // Only sets the force-end flag on the manager; the main loop and encounter waits react to
        // it.
        SingletonMonoBehaviour<SubPartyMng>.instance.m_isForceEndMission = true;
    }

    public int GetBossFinishKind()
    {
        // Looks the party up through the manager by party number rather than using this instance.
        SubParty party = SingletonMonoBehaviour<SubPartyMng>.instance.Get((int)partyNum);
        // The boss finish kind comes from that party's dungeon data.
        return party.dungeonInfo.bossFinishKind;
    }

    public string GetBossFinishEffect()
    {
        // Same finish kind as the effect choice, so effect and wait stay in step.
        int finishKind = this.GetBossFinishKind();
        // finishKind 0..2 chooses the boss death effect. Any other value gives null, and the wait
        // below gives 0.
        if (finishKind == 0)
        {
            return "ef_Boss_dead01";
        }
        else if (finishKind == 1)
        {
            return "ef_Boss_dead02";
        }
        else if (finishKind == 2)
        {
            return "ef_Boss_dead03";
        }
        return null;
    }

    public float GetBossFinishWait()
    {
        // Kind 0 waits 1 second, kinds 1 and 2 wait 2 seconds, and any other kind waits 0.
        int finishKind = this.GetBossFinishKind();
        if (finishKind == 0)
        {
            return 1f;
        }
        else if (finishKind == 1)
        {
            return 2f;
        }
        else if (finishKind == 2)
        {
            return 2f;
        }
        return 0f;
    }
    public void updateSkillSet()
    {
    }
    /// <summary>
    /// ExceptionLog送信.
    /// </summary>
    [System.Diagnostics.Conditional("EARTH_DEBUG_MENU")]
    private void THROW_EXCEPTION(bool ex, string error)
    {
        // Because of the Conditional attribute, calls to this method are removed unless
        // EARTH_DEBUG_MENU is defined. Only a false ex is reported.
        if (!ex)
        {
            // The message is prefixed with the class file name before it is logged as a handled
            // exception.
            UnityException exception = new UnityException("SubParty.cs:" + error);
            Crittercism.LogHandledException(exception);
        }
    }
};
