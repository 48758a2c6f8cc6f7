/*
 * Runs one placed map object through a state machine: Initialize sets INITIALIZE, then Update
 * builds per-LOD arrays, the label and the extension components, moves to READY, and moves to IDLE
 * once the map reports readygo. A delete request then leads through FINALIZE to DIE. Outside
 * Battle mode, UpdateLOD advances each LOD level through NONE, LOADING, READY, IDLE and DELETTING
 * according to camera distance, and UpdateScale scales, billboards, fades and z-offsets the shown
 * model. LateUpdate plays the touch bounce and the shadow fade while the unit is IDLE. The
 * parallel arrays indexed by LOD level, m_map, m_kind and the static ObjectLayer are the state
 * these methods share.
 */
using UnityEngine;
using System.Collections.Generic;

//======================================================================//
public class objUnit : MonoBehaviour
{
    /// <summary>
    /// カメラキャッシュ
    /// </summary>
    public Transform m_objCamera;

    /// <summary>
    /// このオブジェクトのキャッシュ
    /// </summary>
    private CacheThis m_this = new CacheThis();
    
    /// <summary>
    /// このオブジェクトのキャッシュ
    /// </summary>
    public class CacheThis : NCache.ObjCache
    {
        /// <summary>
        /// オブジェクトです。
        /// </summary>
        /// <value>The unit.</value>
        public objUnit unit{get;private set;}

        /// <summary>
        /// オブジェクトのキャッシュを処理します。
        /// </summary>
        /// <param name="go">Go.</param>
        protected override void FindCache(GameObject go)
        {
            // Start runs this cache against the unit's own object. UpdateLOD and UpdateScale then
            // read the cached transform as the unit's position and as the parent that carries the
            // placement rotations.
            unit = go.GetComponent<objUnit>();
        }
    }

    /// <summary>
    /// 表示オブジェクトのキャッシュ
    /// </summary>
    public class CacheObjThis : NCache.ObjCache
    {
        /// <summary>
        /// レンダラー一覧
        /// </summary>
        public Renderer[] renderers{get;private set;}

        /// <summary>
        /// マテリアル一覧
        /// </summary>
        public Material[] materials{get;private set;}

        /// <summary>
        /// オブジェクトのキャッシュを処理します。
        /// </summary>
        /// <param name="go">Go.</param>
        protected override void FindCache(GameObject go)
        {
            // Passing true also collects renderers under inactive objects. This matters because
            // UpdateLOD runs this cache on a display object it deactivated right after building
            // it.
            renderers = go.GetComponentsInChildren<Renderer>(true);
            if(renderers != null) {
                List<Material> list = new List<Material>();
                foreach(Renderer r in renderers) {
                    // Renderer.materials returns per-renderer material instances. Shader swaps and
                    // z-offset writes made through this array therefore affect only this model.
                    list.AddRange(r.materials);
                }
                // If no renderer has a material, materials stays null. SetDefaultShader and
                // SetDiscoveryShader check for that null before they use it.
                if(list.Count > 0) {
                    materials = list.ToArray();
                }
            }
        }
    }

    /// <summary>
    /// 属性
    /// </summary>
    private int m_attribute;

    /// <summary>
    /// UI追従用
    /// </summary>
    private bool m_bInViewVolume = true;

    /// <summary>
    /// 状態
    /// </summary>
    public eOBJ_STATE m_eState;
    
	/// <summary>
    /// 削除フラグ
	/// </summary>
	public bool m_bDelete;

    /// <summary>
    /// イニシャライズ済みかどうか
    /// </summary>
    public bool isInitialized { get; private set; }

    /// <summary>
    /// マップ情報
    /// </summary>
    private objMap m_map;

    /// <summary>
    /// 種別情報
    /// </summary>
    private objKind m_kind;

    /// <summary>
    /// モデルコンポーネント
    /// </summary>
    private objModel m_model;

    /// <summary>
    /// LOD状態
    /// </summary>
    private eOBJ_LOD_STATE[] m_lodState;

    /// <summary>
    /// LODリソース
    /// </summary>
    private ExternalRequest[] m_lodResource;

    /// <summary>
    /// LODオブジェクト
    /// </summary>
    private GameObject[] m_lodObj;

    /// <summary>
    /// LODオブジェクトに設定されているオブジェクトのキャッシュ
    /// </summary>
    private CacheObjThis[] m_lodObjThis;

    /// <summary>
    /// LODオブジェクトのアニメイベント
    /// </summary>
    private objAnimEvent[] m_lodAnimEvent;

    /// <summary>
    /// LODオブジェクトの暗色解除要求
    /// </summary>
    private bool[] m_lodFuncDatkColor;

    /// <summary>
    /// LODオブジェクトの拡縮情報
    /// </summary>
    private entityObjScale[] m_lodObjScale;

    /// <summary>
    /// LODオブジェクトの前回のローカル回転
    /// </summary>
    private Quaternion[] m_preLocalRotationArr;

    /// <summary>
    /// LODオブジェクトの前回のZオフセット
    /// </summary>
    private float[] m_preZOffset;

    /// <summary>
    /// 固定オブジェクトの行列計算済みかどうか
    /// </summary>
    private bool m_calculated;

    /// <summary>
    /// LODオブジェクトのZオフセット倍率
    /// </summary>
    private float[] m_offsetScale;

    /// <summary>
    /// 固定オブジェクトのワールド→ローカル行列
    /// </summary>
    private Matrix4x4 m_matThisW2L = Matrix4x4.identity;

    /// <summary>
    /// 固定オブジェクトの上方向
    /// </summary>
    private Vector3 m_dirObjToUp = Vector3.up;

    /// <summary>
    /// パーティ情報
    /// </summary>
    private entityParty _m_party;

    /// <summary>
    /// 飛び跳ね処理中かどうか
    /// </summary>
    private bool poyonFunc;

    /// <summary>
    /// 飛び跳ね処理の経過値
    /// </summary>
    private float poyonTime;

    /// <summary>
    /// 表示オブジェクトに追従させる追加オブジェクト
    /// </summary>
    private List<GameObject> extendObjectList = new List<GameObject>();

    /// <summary>
    /// オブジェクトのキャッシュ
    /// </summary>
     private objUnit.CacheObjUnit m_cacheObjUnit = new objUnit.CacheObjUnit();

    /// <summary>
    /// オブジェクトのキャッシュ
    /// </summary>
    private class CacheObjUnit : NCache.ObjCache
	{
        /// <summary>
        /// ワールドレイヤーのキャッシュ
        /// </summary>
        private Transform transformWL;

        /// <summary>
        /// 回転のキャッシュ
        /// </summary>
        private Transform transformNL;

        /// <summary>
        /// ワールドレイヤーのオイラー角
        /// </summary>
        private Vector3 eulerWL;

        /// <summary>
        /// 回転のオイラー角
        /// </summary>
        private Vector3 eulerNL;

        /// <summary>
        /// このオブジェクトのオイラー角
        /// </summary>
        private Vector3 eulerThis;

        /// <summary>
        /// このオブジェクトのポジション
        /// </summary>
        private Vector3 posThis;

        /// <summary>
        /// オブジェクトのキャッシュを処理します。
        /// </summary>
        /// <param name="go">Go.</param>
        protected override void FindCache(GameObject go)
        {
            // transformWL is the object three levels above this one and transformNL the one two
            // levels above. The IDLE step applies the map's pos.y as a yaw on the first, pos.x as
            // a pitch on the second, and pos.z as this object's local height.
            transformWL = transform.parent.parent.parent;   // ObjectRoot-ObjectSet-world-graphics
            transformNL = transform.parent.parent;          // ObjectRoot-ObjectSet-rotation
        }

        /// <summary>
        /// ワールドレイヤーを回転します(オイラー角指定)。
        /// </summary>
        /// <param name="eulerAngle">オイラー角.</param>
        public void SetWLRotation(Vector3 eulerAngle)
        {
            // Each setter keeps the last value it applied and writes the transform only when the
            // new value differs. The cached value starts at zero, so a first request of (0,0,0)
            // writes nothing.
            if(eulerWL != eulerAngle) {
                eulerWL = eulerAngle;
                transformWL.localRotation = Quaternion.Euler(eulerAngle);
            }
        }

        /// <summary>
        /// 回転を回転します(オイラー角指定)。
        /// </summary>
        /// <param name="eulerAngle">オイラー角.</param>
        public void SetNLRotation(Vector3 eulerAngle)
        {
            if(eulerNL != eulerAngle) {
                eulerNL = eulerAngle;
                transformNL.localRotation = Quaternion.Euler(eulerAngle);
            }
        }

        /// <summary>
        /// このオブジェクトを回転します(オイラー角指定)。
        /// </summary>
        /// <param name="eulerAngle">オイラー角.</param>
        public void SetThisRotation(Vector3 eulerAngle)
        {
            if(eulerThis != eulerAngle) {
                eulerThis = eulerAngle;
                transform.localRotation = Quaternion.Euler(eulerAngle);
            }
        }

        /// <summary>
        /// このオブジェクトをセットします。
        /// </summary>
        /// <param name="pos">ポジション.</param>
        public void SetThisPosition(Vector3 pos)
        {
            // The INITIALIZE step writes localPosition directly without going through this setter.
            // posThis therefore stays at zero until the first SetThisPosition call, which will
            // then write even if the position already matches.
            if(posThis != pos) {
                posThis = pos;
                transform.localPosition = pos;
            }
        }
	}

    /// <summary>
    /// カメラ角度の上限
    /// </summary>
    [UnityEngine.SerializeField]
    private float camMax = 68f;

	/// <summary>
	/// エフェクトの拡張部分
	/// </summary>
	public List<objUnitExtension> objExtension = new List<objUnitExtension> ();

    /// <summary>
    /// Lodに設定されているオブジェクト設置レイヤーレイヤー
    /// </summary>
    static int ObjectLayer = 0;

    /// <summary>
    /// マップ情報の出力
    /// </summary>
    [ContextMenu("Output Map")]
    private void OutputMap()
    {
    }

    /// <summary>
    /// 追従オブジェクトを追加する
    /// </summary>
    /// <param name="go">Go.</param>
    public void AddExtendObject(GameObject go)
    {
        // A follower that is already in the list is not added a second time, so a duplicate add
        // has no effect.
        if(!extendObjectList.Contains(go)) {
            extendObjectList.Add(go);
        }
    }

    /// <summary>
    /// 追従オブジェクトを削除する
    /// </summary>
    /// <param name="go">Go.</param>
    public void RemoveExtendObject(GameObject go)
    {
        // Removing an object that is not in the list does nothing.
        if(extendObjectList.Contains(go)) {
            extendObjectList.Remove(go);
        }
    }

    /// <summary>
    /// 追従オブジェクトを表示オブジェクトの子にする
    /// </summary>
    public void UpdateExtendObjects()
    {
        // Each non-null follower is reparented under the LOD 0 display object. UpdateScale calls
        // this when a fade-in starts, so followers move along with the newest shown model.
        if(extendObjectList != null && m_lodObj.Length > 0 && m_lodObj[0] != null) {
            for(int i = 0, count = extendObjectList.Count; i < count; i++) {
                GameObject go = extendObjectList[i];
                if(go != null) {
                    EarthUtil.SetGameObjectParent(go.transform, m_lodObj[0].transform);
                }
            }
        }
    }

    /// <summary>
    /// パーティ情報
    /// </summary>
    private entityParty m_party {
        get {
            // The party for user 1 is fetched on first access and then reused. A null result is
            // not cached, so the lookup runs again on the next access.
            if(_m_party == null) {
                _m_party = SingletonMonoBehaviour<dbParty>.instance.GetUser(1);
            }
            return _m_party;
        }
    }

    /// <summary>
    /// モデルコンポーネントの取得
    /// </summary>
    /// <returns>The model.</returns>
    public objModel GetModel()
    {
        return m_model;
    }

    /// <summary>
    /// LODオブジェクトの取得
    /// </summary>
    /// <returns>The lod object array.</returns>
    public GameObject[] GetLodObjArr()
    {
        return m_lodObj;
    }

    /// <summary>
    /// 準備完了状態か
    /// </summary>
    /// <returns><c>true</c>, if ready, <c>false</c> otherwise.</returns>
    public bool IsReady()
    {
        // Only the READY state counts. Once readygo moves the unit to IDLE, this returns false.
        return m_eState == eOBJ_STATE.READY;
    }

    /// <summary>
    /// 視錐台内かどうかを設定する
    /// </summary>
    /// <param name="enable">If set to <c>true</c> enable.</param>
    public void SetInViewVolume(bool enable)
    {
        // When this is false, GetShadowAlpha returns 0 at once, so the shadow hides without
        // fading.
        m_bInViewVolume = enable;
    }

    /// <summary>
    /// 視錐台内かどうか
    /// </summary>
    /// <returns><c>true</c>, if in view volume, <c>false</c> otherwise.</returns>
    public bool IsInViewVolume()
    {
        return m_bInViewVolume;
    }

    /// <summary>
    /// ラベルアイコンの取得
    /// </summary>
    /// <returns>The label icon.</returns>
    /// <param name="map">マップ情報.</param>
    private int GetLabelIcon(objMap map)
    {
        // Checks run in a fixed order. An effect object gives 7. A dungeon gives 3 if its target
        // icon is DUNGEON and 6 otherwise. Any other object falls to its label kind: FACILITY
        // gives 1, RAID_BOOS gives 5, anything else gives 0. SetupLabel shows a label icon only
        // for 3, 6 and 7.
        if(SingletonMonoBehaviour<objMng>.instance.IsEffectObject(map.id)) {
            return 7;
        }
        if(SingletonMonoBehaviour<dbDungeon>.instance.Is(m_map.id)) {
            if(m_map.targetIcon == eTARGETICON.DUNGEON) {
                return 3;
            }
            return 6;
        }
        switch((eLABELKIND)m_map.labelkind) {
        case eLABELKIND.FACILITY:
            return 1;
        case eLABELKIND.RAID_BOOS:
            return 5;
        default:
            return 0;
        }
    }

    /// <summary>
    /// 見え方ラベルの設定
    /// </summary>
    /// <param name="discovery">発見状態.</param>
    /// <param name="firstAnim">If set to <c>true</c> first animation.</param>
    public void SetupLabel(eDISCOVERY discovery, bool firstAnim = false)
    {
        // Effect objects and maps with a label kind of zero or less get no label work at all.
        if(SingletonMonoBehaviour<objMng>.instance.IsEffectObject(m_map)) {
            return;
        }
        // A firstAnim request stored on the map forces the label animation here. The flag is
        // cleared near the end of this method after the label fields are written.
        if(m_map.firstAnim) {
            firstAnim = true;
        }
        if(m_map.labelkind <= 0) {
            return;
        }

        string titleId = null;
        string labelId = null;
        // Event labels depend on the user flag checked here. The first displayable event whose
        // chapter matches category 2 and whose lookObjectId equals this map id supplies both the
        // title id and the name id.
        if(m_map.labelkind == (int)eLABELKIND.EVENT && SingletonMonoBehaviour<dbUser>.instance.userFlags.Get(13)) {
            List<int> events = SingletonMonoBehaviour<dbQuestUser>.instance.GetDispEvent();
            if(events != null) {
                for(int i = 0; i < events.Count; i++) {
                    entityChapterMast chapter = SingletonMonoBehaviour<dbChapterMast>.instance.Get(2, events[i]);
                    if(chapter == null || chapter.category != 2 || chapter.lookObjectId != m_map.id) {
                        continue;
                    }
                    titleId = chapter.msgidInfo;
                    labelId = chapter.msgidName;
                    break;
                }
                // When no event matches, the existing label is deleted through the UI scene and
                // the method stops. If GetDispEvent returns null, or the flag is off, control
                // instead falls through to label creation with no event ids.
                if(string.IsNullOrEmpty(labelId)) {
                    // 表示対象のイベントが無ければラベルを破棄
                    if(m_label != null) {
                        euiMapObjMng mapObjMng = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMapObjMng>();
                        if(mapObjMng != null) {
                            mapObjMng.DeleteObjUI(m_label);
                            m_label = null;
                        }
                    }
                    return;
                }
            }
        }

        // The label is created only once. Event title and name ids are copied only at creation, so
        // later calls do not refresh them on an existing label.
        if(m_label == null) {
            euiMapObjMng mapObjMng = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMapObjMng>();
            if(mapObjMng != null) {
                m_label = mapObjMng.CreateObjUI(this, 0);
                if(m_label != null && m_map.labelkind == (int)eLABELKIND.EVENT) {
                    if(!string.IsNullOrEmpty(titleId)) {
                        m_label.titleId = titleId;
                    }
                    m_label.labelid = labelId;
                }
            }
        }
        // Without a map-object UI scene no label exists and nothing more is set.
        if(m_label == null) {
            return;
        }

        int labelIcon = 0;
        eUNKNOWNICON unknownIcon = eUNKNOWNICON.NONE;
        bool isNew = false;
        bool clear = false;
        bool complete = false;
        bool isProduce = false;
        euiMapObj.eDispFlag dispFlag = euiMapObj.eDispFlag.None;

        // The label's LOD visibility range is copied from the map on every call.
        m_label.lodMin = m_map.GetLabelMin();
        m_label.lodMax = m_map.GetLabelMax();

        // REGION_DISCOVERED and DISCOVERY show only an "unknown" icon chosen by target icon.
        // DISCOVERED shows the label icon for 3, 6 and 7, plus the text label unless the icon is
        // 7. For example, a dungeon whose target icon is DUNGEON gives labelIcon 3 and the flags
        // LabelIcon and Label. Other discovery states add no icon flags here.
        switch(discovery) {
        case eDISCOVERY.REGION_DISCOVERED:
        case eDISCOVERY.DISCOVERY:
            switch(m_map.targetIcon) {
            case eTARGETICON.DUNGEON:
                unknownIcon = eUNKNOWNICON.DUNGEON;
                dispFlag |= euiMapObj.eDispFlag.UnknownIcon;
                break;
            case eTARGETICON.ENEMY:
            case eTARGETICON.BOSS:
            case eTARGETICON.EVENT:
            case eTARGETICON.RAID:
            case eTARGETICON.NPC:
            case eTARGETICON.FACILITY:
                unknownIcon = eUNKNOWNICON.TARGET;
                dispFlag |= euiMapObj.eDispFlag.UnknownIcon;
                break;
            case eTARGETICON.TREASURE:
                unknownIcon = eUNKNOWNICON.TREASURE;
                dispFlag |= euiMapObj.eDispFlag.UnknownIcon;
                break;
            }
            break;
        case eDISCOVERY.DISCOVERED:
            labelIcon = GetLabelIcon(m_map);
            switch(labelIcon) {
            case 3:
            case 6:
            case 7:
                dispFlag |= euiMapObj.eDispFlag.LabelIcon;
                break;
            }
            if(labelIcon != 7) {
                dispFlag |= euiMapObj.eDispFlag.Label;
            }
            break;
        }

        // These flags are added whatever the discovery state. complete and clear are exclusive,
        // but both set the Clear display flag.
        if(m_map.missionNew) {
            isNew = true;
            dispFlag |= euiMapObj.eDispFlag.New;
        }
        if(m_map.missionClear) {
            if(m_map.missionComplete) {
                complete = true;
            } else {
                clear = true;
            }
            dispFlag |= euiMapObj.eDispFlag.Clear;
        }
        if(m_map.IsProductionFacility() && m_map.IsProduce()) {
            isProduce = true;
            dispFlag |= euiMapObj.eDispFlag.Produce;
        }

        // Label fields are written only when firstAnim is requested or a computed value differs
        // from the label's current one. Calling this repeatedly with unchanged data leaves the
        // label untouched.
        if(firstAnim || m_label.labelIcon != labelIcon || m_label.unknownIcon != unknownIcon || m_label.isNew != isNew
            || m_label.clear != clear || m_label.complete != complete || m_label.isProduce != isProduce || m_label.dispFlag != dispFlag) {
            m_label.dispFlag = euiMapObj.eDispFlag.None;
            m_label.labelIcon = labelIcon;
            m_label.firstAnim = firstAnim;
            m_label.unknownIcon = unknownIcon;
            m_label.isNew = isNew;
            m_label.clear = clear;
            m_label.complete = complete;
            m_label.isProduce = isProduce;
            m_label.dispFlag = dispFlag;
        }
        m_map.firstAnim = false;

        // A cleared mission also switches ON_MISSION_BUILD objects to the emission shader through
        // AfterMissionClear.
        if(m_map.missionClear) {
            AfterMissionClear();
        }
    }

    /// <summary>
    /// ラベルを表示する
    /// </summary>
    public void DispLabel()
    {
        if(m_label != null) {
            m_label.Disp();
        }
    }

    /// <summary>
    /// ラベルを非表示にする
    /// </summary>
    public void DispOffLabel()
    {
        if(m_label != null) {
            m_label.DispOff();
        }
    }

    /// <summary>
    /// 発見状態の変更
    /// </summary>
    /// <param name="discovery">変更後の発見状態.</param>
    public void Discovery(eDISCOVERY discovery)
    {
        // Both switches read the discovery value stored on the map and compare it with the
        // requested one. This method does not write the stored value itself.
        if(m_map == null) {
            return;
        }

        // 発見時に暗色表示を解除する
        switch((eDISCOVERY)m_map.discovery) {
        case eDISCOVERY.FIXED:
        case eDISCOVERY.REGION_DISCOVERY:
        case eDISCOVERY.HIDDEN:
        case eDISCOVERY.REGION_HIDDEN:
        case eDISCOVERY.REGION_DISCOVERED:
            if(discovery == eDISCOVERY.DISCOVERY || discovery == eDISCOVERY.DISCOVERED) {
                if(m_lodFuncDatkColor != null) {
                    for(int i = 0; i < m_lodFuncDatkColor.Length; i++) {
                        m_lodFuncDatkColor[i] = true;
                    }
                }
            }
            break;
        }

        // ラベル表示
        switch((eDISCOVERY)m_map.discovery) {
        case eDISCOVERY.FIXED:
        case eDISCOVERY.REGION_DISCOVERY:
        case eDISCOVERY.HIDDEN:
        case eDISCOVERY.REGION_HIDDEN:
        case eDISCOVERY.REGION_DISCOVERED:
        case eDISCOVERY.DISCOVERY:
            // Only an existing label is refreshed. Setting the map's firstAnim first makes
            // SetupLabel replay the label animation before the label is shown.
            if(discovery == eDISCOVERY.DISCOVERED && m_label != null) {
                m_map.firstAnim = true;
                SetupLabel(discovery, false);
                m_label.Disp();
            }
            break;
        }

        // A REGION_HIDDEN stored state ends the label extensions. Reaching DISCOVERED ends the
        // discovery extensions. Both were added in INITIALIZE according to discovery state.
        if((eDISCOVERY)m_map.discovery == eDISCOVERY.REGION_HIDDEN) {
            for(int i = 0; i < objExtension.Count; i++) {
                if(objExtension[i] is objUnit_label) {
                    objExtension[i].Kill();
                }
            }
        }

        if(discovery == eDISCOVERY.DISCOVERED) {
            for(int i = 0; i < objExtension.Count; i++) {
                if(objExtension[i] is objUnit_discovery) {
                    objExtension[i].Kill();
                }
            }
        }
    }

    /// <summary>
    /// 属性を確認する
    /// </summary>
    /// <returns><c>true</c>, if attribute was set, <c>false</c> otherwise.</returns>
    /// <param name="attr">属性.</param>
    public bool CheckAttribute(int attr)
    {
        // Each attribute is one bit of m_attribute. For example, attr 2 tests mask 4, which Start
        // sets with 1 << 2.
        return (m_attribute & (1 << attr)) != 0;
    }

    /// <summary>
    /// are called when the script instance is being loaded.
    /// </summary>
    void Awake()
    {
    }

    /// <summary>
    /// Start is called on the frame when a script is enabled just before any of the Update methods is called the first time.
    /// </summary>
    void Start()
    {
        // The camera transform and the object layer are looked up here. ObjectLayer is static, so
        // every unit writes the same value.
        m_objCamera = SingletonMonoBehaviour<StaticComponentMng>.instance.mainCamera.transform;
        m_this.Initialize(this.gameObject);
        m_bUseShadow = IsUseShadow();
        ObjectLayer = LayerMask.NameToLayer("object");
        // Attributes are taken from substrings of the map's kind string. They exist only if
        // Initialize set m_map before Start ran; otherwise m_attribute stays 0.
        if(m_map != null) {
            if(m_map.kind.Contains("TerrainClose")) {
                m_attribute |= 1<<(int)eOBJ_ATTRIBUTE.TERRAIN_CLOSE;
            }
            if(m_map.kind.Contains("Animal")) {
                m_attribute |= 1<<(int)eOBJ_ATTRIBUTE.ANIMAL;
            }
            if (m_map.kind.Contains("obj_Tower19_Center") || m_map.kind.Contains("obj_Tower19b_Center"))
            {
                m_attribute |= 1 << (int)eOBJ_ATTRIBUTE.ON_MISSION_BUILD;
            }
        }
    }

    /// <summary>
    /// Use for everything that won't affect CG more than once per frame.
    /// </summary>
    void Update()
    {
        // In Battle mode the whole update is skipped, so state transitions and LOD loading pause
        // until the mode changes.
        if(SingletonMonoBehaviour<Switcher>.instance.nowMode == Switcher.Mode.Battle) {
            return;
        }

        // LOD streaming runs only while the map's discovery value is at least 2. Below that, no
        // LOD leaves NONE and FINALIZE finds nothing to wait for.
        if( m_map.discovery >= 2 ) {
            UpdateLOD();
        }

        switch( m_eState ) {
        case eOBJ_STATE.INITIALIZE:
            m_cacheObjUnit.Initialize( this.gameObject );
            m_cacheObjUnit.transform.localPosition = new Vector3(0f, m_map.pos.z, 0f);
            // Every per-LOD array shares the length lodNum and is indexed by LOD level. With
            // lodNum zero all of them are null, the loop below does not run, and UpdateLOD returns
            // at once.
            if( m_kind.lodNum > 0 ) {
                m_lodState = new eOBJ_LOD_STATE[m_kind.lodNum];
                m_lodResource = new ExternalRequest[m_kind.lodNum];
                m_lodObj = new GameObject[m_kind.lodNum];
                m_lodObjThis = new CacheObjThis[m_kind.lodNum];
                m_lodAnimEvent = new objAnimEvent[m_kind.lodNum];
                m_lodFuncDatkColor = new bool[m_kind.lodNum];
                m_lodObjScale = new entityObjScale[m_kind.lodNum];
                m_preLocalRotationArr = new Quaternion[m_kind.lodNum];
                m_preZOffset = new float[m_kind.lodNum];
                m_offsetScale = new float[m_kind.lodNum];
            } else {
                m_lodState = null;
                m_lodResource = null;
                m_lodObj = null;
                m_lodObjThis = null;
                m_lodAnimEvent = null;
                m_lodFuncDatkColor = null;
                m_lodObjScale = null;
                m_preLocalRotationArr = null;
                m_preZOffset = null;
                m_offsetScale = null;
            }

            for( int i = 0 ; i < m_kind.lodNum ; i++ ) {
                m_lodState[i] = eOBJ_LOD_STATE.NONE;
                m_lodResource[i] = null;
                m_lodObj[i] = null;
                m_lodObjThis[i] = new CacheObjThis();
                m_lodAnimEvent[i] = null;
                m_lodFuncDatkColor[i] = false;
                m_lodObjScale[i] = null;
                m_preLocalRotationArr[i] = Quaternion.identity;
                m_preZOffset[i] = 0f;
                m_offsetScale[i] = 1.0f;

                // The scale entry is looked up by the LOD's scale name, with the "default" entry
                // as fallback. UpdateLOD and UpdateScale read it for cut and scale distances.
                m_lodObjScale[i] = SingletonMonoBehaviour<dbObjScale>.instance.Get(m_kind.lodScale[i]);
                if (m_lodObjScale[i] == null) {
                    m_lodObjScale[i] = SingletonMonoBehaviour<dbObjScale>.instance.Get("default");
                }
            }

            // 初期アイコン状態設定
            m_map.labelIcon = GetLabelIcon(m_map);
            // The label is first set up with the map's current discovery state, before any
            // extension exists.
            SetupLabel((eDISCOVERY)m_map.discovery);

            // コンポーネント追加
            m_model = this.gameObject.AddComponent<objModel>();
            // Extra components are chosen by exact kind id and added to the cache's object.
            // Unlisted ids get none here.
            switch(m_kind.id) {
            case "ITM":
                objExtension.Add(m_cacheObjUnit.gameObject.AddComponent<objUnit_ITM>());
                break;
            case "vic_Ship01":
            case "vic_Ship01_op":
            case "vic_Ship04a":
            case "vic_Ship04b":
            case "vic_Ship05":
                objExtension.Add(m_cacheObjUnit.gameObject.AddComponent<objUnit_ship>());
                break;
            case "avatar11":
            case "avatar21":
                SetupAvatarModel();
                var dispPrty = m_cacheObjUnit.gameObject.AddComponent<dispParty>();
                // t is 1 for avatar11 and 2 for avatar21. The default branch cannot be reached
                // inside this case.
                int t = 0;
                switch(m_kind.id) {
                case "avatar11":
                    t = 1;
                    break;
                case "avatar21":
                    t = 2;
                    break;
                default:
                    break;
                }
                dispPrty.Setup(t);

                var dispSc = m_cacheObjUnit.gameObject.AddComponent<dispScale>();
                dispSc.Setup(m_map);
                break;
            case "eventavatar":
                var dispPrty2 = m_cacheObjUnit.gameObject.AddComponent<dispParty>();
                int t2 = 1;
                dispPrty2.Setup(t2);
                var dispSc2 = m_cacheObjUnit.gameObject.AddComponent<dispScale>();
                dispSc2.Setup(m_map);
                break;
            default:
                break;
            }

            // アクション設定
            if (m_kind.actionid != null)
            {
                // Each letter found in actionid adds its own extension, so an id holding both G
                // and R adds two.
                if (m_kind.actionid.Contains("G"))
                {
                    objExtension.Add(m_cacheObjUnit.gameObject.AddComponent<objUnit_enemy_mission>());
                }
                if (m_kind.actionid.Contains("R"))
                {
                    objExtension.Add(m_cacheObjUnit.gameObject.AddComponent<objUnit_reaction>());
                }
                if (m_kind.actionid.Contains("E"))
                {
                    objExtension.Add(m_cacheObjUnit.gameObject.AddComponent<objUnit_effect>());
                }
            }
            if(m_map.IsProductionFacility()) {
                objExtension.Add(m_cacheObjUnit.gameObject.AddComponent<objUnit_kirakira>());
            }
			// The random sparkle is added only when the master enables it and the object does not
			// already have one.
			if( SingletonMonoBehaviour<dbKirakiraMast>.instance.IsDisp( m_map.id ) ) {
				if( m_cacheObjUnit.gameObject.GetComponent<objUnit_kirakiraRandom>() == null ) {
					objExtension.Add(m_cacheObjUnit.gameObject.AddComponent<objUnit_kirakiraRandom>());
				}
			}
            // FIXED and REGION_HIDDEN get both label and discovery extensions. The other
            // undiscovered states get only the discovery one, and DISCOVERED gets neither.
            // Discovery later ends these by type.
            switch((eDISCOVERY)m_map.discovery) {
            case eDISCOVERY.FIXED:
                objExtension.Add(m_cacheObjUnit.gameObject.AddComponent<objUnit_label>());
                objExtension.Add(m_cacheObjUnit.gameObject.AddComponent<objUnit_discovery>());
                break;
            case eDISCOVERY.REGION_HIDDEN:
                objExtension.Add(m_cacheObjUnit.gameObject.AddComponent<objUnit_label>());
                objExtension.Add(m_cacheObjUnit.gameObject.AddComponent<objUnit_discovery>());
                break;
            case eDISCOVERY.REGION_DISCOVERY:
            case eDISCOVERY.HIDDEN:
            case eDISCOVERY.REGION_DISCOVERED:
            case eDISCOVERY.DISCOVERY:
                objExtension.Add(m_cacheObjUnit.gameObject.AddComponent<objUnit_discovery>());
                break;
            case eDISCOVERY.DISCOVERED:
                break;
            }

            // エフェクトの拡張部分初期化
            for( int i = 0 ; i < objExtension.Count ; i++ ) {
                objExtension[i].Initialize( this, m_kind, m_map );
            }


            // INITIALIZE finishes within a single frame and moves straight to READY.
            isInitialized = true;
            m_eState = eOBJ_STATE.READY;
            break;
        case eOBJ_STATE.READY:
            // Both checks run in the same frame. If readygo is also set, the state ends as IDLE,
            // and the IDLE branch handles the delete on the next frame.
            if( m_bDelete ) {
                for(int i = 0 ; i < objExtension.Count ; i++) {
                    objExtension[i].Kill();
                }
                m_eState = eOBJ_STATE.FINALIZE;
            }
            if(m_map.readygo) {
                if (m_label != null)
                {
                    m_label.Disp();
                }

                m_eState = eOBJ_STATE.IDLE;
            }
            break;
        case eOBJ_STATE.IDLE:
            // A map update reapplies the yaw, pitch and height through the change-checking setters
            // and then clears the request. TERRAIN_CLOSE objects also have their cloud area
            // rebuilt.
            if(m_map.update) {
                m_cacheObjUnit.SetWLRotation(new Vector3(0f, m_map.pos.y, 0f));
                m_cacheObjUnit.SetNLRotation(new Vector3(m_map.pos.x, 0f, 0f));
                m_cacheObjUnit.SetThisPosition(new Vector3(0f, m_map.pos.z, 0f));
				if( CheckAttribute((int)eOBJ_ATTRIBUTE.TERRAIN_CLOSE) ) {
					// 再生成
					SingletonMonoBehaviour<ObjCloudMng>.instance.ReCreateArea(m_map.areaid);
				}
                m_map.update = false;
            }
            if( m_bDelete ) {
                if(m_label != null)
                {
                    m_label.DispOff();
                }
                for(int i = 0 ; i < objExtension.Count ; i++) {
                    objExtension[i].Kill();
                }
                m_eState = eOBJ_STATE.FINALIZE;
            }
            break;
        case eOBJ_STATE.FINALIZE:
            // Teardown waits until every LOD has returned to NONE through UpdateLOD and every
            // extension reports dead. The unit reaches DIE only after that, even if no UI scene is
            // found to delete the label.
            bool isEnd = true;
            for( int i = 0 ; i < m_kind.lodNum ; i++ ) {
                if( m_lodState[i] != eOBJ_LOD_STATE.NONE ) {
                    isEnd = false;
                }
            }
            for(int i = 0 ; i < objExtension.Count ; i++) {
                if(objExtension[i].IsDead() == false) {
                    isEnd = false;
                }
            }
            if( isEnd ) {

                if(m_label != null)
                {
                    euiMapObjMng mapObjMng = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiMapObjMng>();
                    if(mapObjMng != null)
                    {
                        mapObjMng.DeleteObjUI(m_label);
                        m_label = null;
                    }
                }
                m_eState = eOBJ_STATE.DIE;
            }
            break;
        default:
            break;
        }
    }
    
    /// <summary>
    /// Use this for everything that needs to be called after CG positions are computed.
    /// </summary>
    void LateUpdate()
    {
        // The bounce and the shadow are animated only in IDLE. Other states leave the scale as it
        // is.
        if(m_eState == eOBJ_STATE.IDLE) {
            poyonUpdate(Time.deltaTime);

            if(m_bUseShadow) {
                UpdateShadow();
            }
        }
    }

    /// <summary>
    /// このオブジェクトを初期化します。
    /// </summary>
    /// <param name="map">マップ情報.</param>
    /// <param name="kind">種別情報.</param>
    public void Initialize( objMap map, objKind kind )
    {
        // Initialize only records data and sets INITIALIZE. Update does the work on its next
        // frame.
        m_eState = eOBJ_STATE.INITIALIZE;
        m_map = map;
        m_kind = kind;

        // Each call for avatar11 adds another dispAvatar component to the avatar manager's object.
        if (m_kind.id == "avatar11") {
            // マップにplayerを表示する場合、アバター情報を消去する
            var dispAv = SingletonMonoBehaviour<AvatarMng>.instance.gameObject.AddComponent<dispAvatar>();
            dispAv.Setup(1);
        }
    }
    
    /// <summary>
    /// このオブジェクトを破棄します。
    /// </summary>
    public void Finalaize()
    {
        // Finalaize only raises the delete flag and moves the object's four-levels-up ancestor
        // under the manager's delete holder. Update's FINALIZE state does the actual release. The
        // hierarchy needs at least four ancestors here.
        m_bDelete = true;
        GameObject del = SingletonMonoBehaviour<objMng>.instance.m_DeleteObj;
        this.transform.parent.parent.parent.parent = del.transform;
    }

    /// <summary>
    /// 破棄状態が完了しているか
    /// </summary>
    /// <returns><c>true</c>, if die was ised, <c>false</c> otherwise.</returns>
    public bool IsDie()
    {
        return ( m_eState == eOBJ_STATE.DIE )?true:false;
    }
    
    /// <summary>
    /// いずれかのLODが描画中か
    /// </summary>
    public bool isDraw { get; private set; }

    /// <summary>
    /// LOD処理
    /// </summary>
    private void UpdateLOD()
    {
        // Without LOD arrays the method returns before resetting isDraw, so isDraw keeps its last
        // value.
        if (m_lodState == null ) {
            return;
        }

        isDraw = false;

        // カメラとの距離
        m_distance = Vector3.Distance( m_objCamera.position, m_this.transform.position );

        int lodNum = 0;

        // LOD
        for( int i = 0 ; i < m_kind.lodNum ; i++ ) {

			// A LOD level with no asset file is skipped and stays in NONE.
			if (string.IsNullOrEmpty(m_kind.lodFile[i])) {
				continue;
			}

            // ワープ距離まで近づいたモデルはアセット常駐しない
            if(!string.IsNullOrEmpty(m_kind.actionid)) {
                if( (m_kind.actionid.Contains("N") || m_kind.actionid.Contains("G") || m_kind.actionid.Contains("T") || m_kind.actionid.Contains("P"))
                    || (CheckAttribute((int)eOBJ_ATTRIBUTE.TERRAIN_CLOSE))) {
                    continue;
                }
            }

            switch( m_lodState[i] ) {
            case eOBJ_LOD_STATE.NONE:

               switch( m_eState ) {
                case eOBJ_STATE.INITIALIZE:
                case eOBJ_STATE.READY:
                case eOBJ_STATE.IDLE:
                    // A load starts only while the manager allows asset loads and the camera's
                    // local z is within 1.2 × disCutoff. For example, disCutoff 100 loads at z ≤
                    // 120, the same bound the IDLE branch uses to unload.
                    if( !SingletonMonoBehaviour<objMng>.instance.suppressUnitAssetLoad )
                    {
                        // ローディング中でなければ表示範囲内で読み込み開始
                        Vector3 pos = m_objCamera.localPosition;
                        if(pos.z <= m_lodObjScale[i].disCutoff * 1.2f) {
                            m_lodResource[i] = SingletonMonoBehaviour<ExternalMng>.instance.LoadAsset(m_kind.path + m_kind.lodFile[i] + ".unity3d", m_kind.lodPrefab[i],
                                                                         typeof(GameObject), m_map.loadPriority);
                            m_lodState[i] =  eOBJ_LOD_STATE.LOADING;
                        }
                        break;
                    }
                    break;
                }
                break;

            case eOBJ_LOD_STATE.LOADING:

                // A request that finished without success leaves the LOD in LOADING until
                // finalization moves it to DELETTING.
                switch( m_eState ) {
                case eOBJ_STATE.INITIALIZE:
                case eOBJ_STATE.READY:
                case eOBJ_STATE.IDLE:
                    // 読み込みを確認
                    if( m_lodResource[i].IsLoaded() == true && m_lodResource[i].IsSuccess() == true ) {
                        // 読み込み順が３つ目以降で複数読み込み中の場合に続けて読み込まない
                        if( m_map.loadPriority <= 10 || SingletonMonoBehaviour<objMng>.instance.unitInitCnt == 0 ) {
                            SingletonMonoBehaviour<objMng>.instance.unitInitCnt++;

                            // アセットバンドルリリース
                            SingletonMonoBehaviour<ExternalMng>.instance.ReleaseAssetBundle( m_lodResource[i] );

                            // 生成
                            m_lodObj[i] = new GameObject("disp"+i);
                            EarthUtil.SetGameObjectParent(m_lodObj[i].transform, transform);

                            // コピー生成
                            GameObject citm = Instantiate( m_lodResource[i].asset ) as GameObject;
                            citm.name = m_kind.lodPrefab[i];
                            // TERRAIN_CLOSE objects get no anim event. Their fades are skipped,
                            // and DELETTING completes as soon as it is reached.
                            if(CheckAttribute((int)eOBJ_ATTRIBUTE.TERRAIN_CLOSE) == false) {
                                m_lodAnimEvent[i] = citm.AddComponent<objAnimEvent>();
                            }
                            EarthUtil.SetGameObjectParent(citm.transform, m_lodObj[i].transform);

                            // モンスター用拡縮(1.8倍)
                            string path = m_kind.path;
                            // The prefix compare uses at most 15 characters, which is the length
                            // of "object_monster/". A shorter path is compared whole. Matching
                            // monsters are scaled by 1.8, except mon0000a_c1, and raised by their
                            // dbMonster offset.
                            int srclen = path.Length;
                            if (srclen>15) {
                                srclen = 15;
                            }
                            if (path.Substring(0,srclen) == "object_monster/") {
                                var localScaleOrg = citm.transform.localScale;
                                if (m_kind.id != "mon0000a_c1") {
                                    localScaleOrg *= 1.8000001f;
                                    citm.transform.localScale = localScaleOrg;
                                }
                                // オフセット値取得
                                if (SingletonMonoBehaviour<dbMonster>.instance.Is(m_kind.id)) {
                                    Vector3 local = citm.transform.localPosition;
                                    local.y += SingletonMonoBehaviour<dbMonster>.instance.Get(m_kind.id).offset;
                                    citm.transform.localPosition = local;
                                }
                            }

                            // 表示レイヤー設定
                            citm.layer = ObjectLayer;
                            // Iterating a Transform visits only direct children. Deeper
                            // descendants keep their prefab layers.
                            foreach( Transform t in citm.transform ) {
                                t.gameObject.layer = ObjectLayer;
                            }
                            
                            // マテリアルシェーダ切り替え
                            if( CheckAttribute((int)eOBJ_ATTRIBUTE.ON_MISSION_BUILD) && m_map.missionClear) {
                                GraphicsUtil.SetEmissionShader(citm);
                            } else {
                                // シェーダー名称を元にシェーダを検索して設定する
                                GraphicsUtil.ReplaceShaders( citm, IsTerrainLight() );
                            }

                            // 影設定
                            GraphicsUtil.SetCastShadow(citm, IsUseShadow());
                            // フェードセットアップ
                            if(m_lodAnimEvent[i] != null) {
                                m_lodAnimEvent[i].objFade.Setup( citm, false );
                            }

                            // The holder starts inactive. UpdateScale activates it when its
                            // fade-in begins, so a new model does not appear before it is in
                            // range.
                            m_lodObj[i].SetActive( false );

                            SkinnedMeshRenderer skin = m_lodObj[i].GetComponentInChildren<SkinnedMeshRenderer>(true);
                            Animator anim = m_lodObj[i].GetComponentInChildren<Animator>(true);
                            // The visibility event is added only when the model has both a skinned
                            // renderer and an animator.
                            if(skin != null && anim != null) {
                                // objModelVisibleEvent通知イベント挿入
                                objModelVisibleEvent visiEvent = skin.gameObject.AddComponent<objModelVisibleEvent>();
                                visiEvent.Initialize(anim);
                            }

                            // The first UpdateScale call sets initial scale, rotation and z
                            // offset. LOD 0 and 1 may carry the label. LOD 1 is kept drawable
                            // outside its cut range while neither LOD 0 nor LOD 1 is IDLE.
                            UpdateScale( m_lodObj[i].transform, m_lodObjScale[i], m_lodAnimEvent[i], m_lodObjThis[i], ref m_preLocalRotationArr[i], ref m_preZOffset[i], ref m_offsetScale[i], (i <= 1)?true:false, (i == 1 && m_lodState[0] != eOBJ_LOD_STATE.IDLE && m_lodState[1] != eOBJ_LOD_STATE.IDLE)?true:false);

                            m_lodState[i] =  eOBJ_LOD_STATE.READY;
                            lodNum++;
                        }
                    }
                    break;
                case eOBJ_STATE.FINALIZE:
                case eOBJ_STATE.DIE:
                    m_lodState[i] = eOBJ_LOD_STATE.DELETTING;
                    break;
                }
                break;

            case eOBJ_LOD_STATE.READY:
                switch( m_eState ) {
                case eOBJ_STATE.INITIALIZE:
                case eOBJ_STATE.READY:
                case eOBJ_STATE.IDLE:

                    // PreCache
                    if(objExtension.Count > 0) {
                        bool isRetCache = true;
                        for(int j = 0; j < objExtension.Count; j++) {
                            if(objExtension[j].PreCache() == false) {
                                isRetCache = false;
                            }
                        }
                        if(isRetCache) {
                            // LOD状態を表示オブジェクト設定済みに遷移
                            m_lodObjThis[i].Initialize( m_lodObj[i] );

                            m_lodState[i] = eOBJ_LOD_STATE.IDLE;
                        }
                    } else {

                        // LOD状態を表示オブジェクト設定済みに遷移
                        m_lodObjThis[i].Initialize( m_lodObj[i] );

                        m_lodState[i] = eOBJ_LOD_STATE.IDLE;
                    }
                    break;
                case eOBJ_STATE.FINALIZE:
                case eOBJ_STATE.DIE:
                    m_lodState[i] = eOBJ_LOD_STATE.DELETTING;
                    break;
                }
                break;


            case eOBJ_LOD_STATE.IDLE:
                switch( m_eState ) {
                case eOBJ_STATE.IDLE:

                    // The local isDraw hides the property of the same name. Assigning the property
                    // with |= makes it true if any LOD drew this frame.
                    bool isDraw = UpdateScale( m_lodObj[i].transform, m_lodObjScale[i], m_lodAnimEvent[i], m_lodObjThis[i], ref m_preLocalRotationArr[i], ref m_preZOffset[i], ref m_offsetScale[i], (i<=1)?true:false, (i == 1 && m_lodState[0] != eOBJ_LOD_STATE.IDLE && m_lodState[1] != eOBJ_LOD_STATE.IDLE)?true:false);

                    this.isDraw |= isDraw;

                    // 非表示（フォーカスオン、オフ）
                    if( isDraw == false ) {
                        // 消滅処理
                        if( m_objCamera.localPosition.z > m_lodObjScale[i].disCutoff * 1.2f ) {
                            m_lodState[i] = eOBJ_LOD_STATE.DELETTING;
                            if(m_lodAnimEvent[i] != null) {
                                m_lodAnimEvent[i].objFade.Disp(null,false,1f);
                            }
                        }
                    }

                    // The dark-colour flag raised by Discovery is consumed once the map is HIDDEN
                    // or at least DISCOVERY.
                    if(m_map.discovery == (int)eDISCOVERY.HIDDEN || m_map.discovery >= (int)eDISCOVERY.DISCOVERY) {
                        // 選択エフェクト処理
                        if(m_lodFuncDatkColor[i]) {
                            m_lodFuncDatkColor[i] = false;
                            GraphicsUtil.SetUnknownColor(m_lodObj[i], false);
                        }
                    }

                    break;
                case eOBJ_STATE.FINALIZE:
                case eOBJ_STATE.DIE:
                    // Only units without extensions start LOD teardown from IDLE in this branch.
                    if(objExtension.Count <= 0) {
                        m_lodState[i] = eOBJ_LOD_STATE.DELETTING;
                        if(m_lodAnimEvent[i] != null) {
                            m_lodAnimEvent[i].objFade.Disp(null,false,1f);
                        }
                    }
                    break;
                }
                lodNum++;
                break;
			case eOBJ_LOD_STATE.DELETTING:
				// Teardown waits for the fade-out to finish, unless there is no anim event or the
				// kind is ITM. A label parented to this LOD is moved back to the unit before the
				// objects are destroyed.
				if(m_lodAnimEvent[i] == null || m_lodAnimEvent[i].objFade.IsDispOff() || m_kind.id == "ITM") {
					m_lodState[i] = eOBJ_LOD_STATE.NONE;
                    if(m_label != null && m_lodObj[i] != null && m_label.objParent == m_lodObj[i].transform) {
                        m_label.objParent = transform;
                    }
                    if(m_lodResource[i] != null) {
                        SingletonMonoBehaviour<ExternalMng>.instance.Unload( m_lodResource[i] );
                    }
					m_lodResource[i] = null;
                    SystemUtil.ReleaseGameObjectAsset(m_lodObj[i], true);
					Destroy( m_lodObj[i] );
					m_lodObj[i] = null;
				}
				break;
            }
        }
    }

    /// <summary>
    /// 種別情報の取得
    /// </summary>
    /// <returns>The m range.</returns>
    public objKind GetKind()
    {
        return m_kind;
    }
    
    /// <summary>
    /// マップ情報の取得
    /// </summary>
    /// <returns>The m range.</returns>
    public objMap GetMap()
    {
        return m_map;
    }

    /// <summary>
    /// オブジェクトのＩＤ取得
    /// </summary>
    /// <returns>The object I.</returns>
    public string GetLabelID() {
        // Returns null for a missing map or an empty label id.
        if(m_map != null && m_map.labelid != string.Empty) {
            return( m_map.labelid );
        }
        return null;
    }

    /// <summary>
    /// ラベル種別の取得
    /// </summary>
    /// <returns>The label kind.</returns>
    public int GetLabelKind() {
        if(m_map != null) {
            return m_map.labelkind;
        }
        return 0;
    }

    /// <summary>
    /// オブジェクト情報の設定
    /// </summary>
    /// <param name="entity">Entity.</param>
    public void SetLodScale(int i, entityObjScale entity) {
        // The index is not checked, so the LOD arrays must already exist from INITIALIZE and i
        // must be below lodNum.
        m_lodObjScale[i] = entity;
    }
    
	/// <summary>
	/// ラベルを取得
	/// </summary>
	/// <returns>The label.</returns>
	public euiMapObj GetLabel() {
		return( m_label );
	}

	/// <summary>
	/// 読み込みを優先する
	/// </summary>
    public void ChangeLoadPriority(int priority) {
    	// The new priority reaches every live request. Null entries, such as levels never loaded
    	// or already unloaded, are skipped.
    	if(m_lodResource == null) {
    		return;
    	}
        int count = m_lodResource.Length;
        for( int i=0; i<count; i++ ) {
            ExternalRequest req = m_lodResource[i];
            if(req != null) {
                SingletonMonoBehaviour<ExternalMng>.instance.ChangePriority( req, priority );
            }
        }
    }

    /// <summary>
    /// タッチ反応するかどうか確認する
    /// </summary>
    /// <returns><c>true</c>, if touch was ised, <c>false</c> otherwise.</returns>
    public bool isTouch() {
        // Only raid-boss labels mark the object as touch-reactive here.
        if(m_map != null && m_map.labelkind == (int)eLABELKIND.RAID_BOOS) {
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// タッチ時の反応
    /// </summary>
    public bool touchReaction() {
        bool isinfowin = true;
        // A unit that is not IDLE ignores the touch but still reports true.
        if(m_eState != eOBJ_STATE.IDLE) {
            return true;
        }

        // 会話するなら会話を優先する
        if(m_map.touchChilds.Count > 0) {
            // 複数会話あり
            objUnit unit = SingletonMonoBehaviour<objMng>.instance.GetUnit( m_map.touchChilds[0] );
            if(unit != null) {
                unit.touchReaction();
            }
            // 飛び跳ね処理
            poyonStart();

            // 先頭を切り取り
            m_map.touchChilds.RemoveAt(0);
            return false;
        } else {

            // 通常

            if(objExtension.Count > 0) {
                // 収穫可能なら
                if(m_map.IsProduce() && m_map.IsProductionComplete()) {
                    isinfowin = false;
                }
                for( int i = 0 ; i < objExtension.Count ; i++ ) {
                    objExtension[i].touchReaction();
                }
                // 飛び跳ね処理
                poyonStart();
            } else {
                // 飛び跳ね処理
                poyonStart();
            }
            if(isinfowin) {
                // 情報ウィンドウ開く
                touchReactionObjInfo();
            }
        }


        return true;
    }

    /// <summary>
    /// パーティか確認
    /// </summary>
    /// <returns>The party number.</returns>
	private int GetPartyNum( string objid )
    {
        // Returns 1 only when the id equals the object id of party 1, and 0 otherwise, including
        // for null or empty ids.
        if(!string.IsNullOrEmpty(objid))
        {
            if (objid == SingletonMonoBehaviour<objMng>.instance.GetObjectIDFromParty(1))
            {
                return 1;
            }
		}
		return 0;
	}
    
    /// <summary>
    /// 情報ウィンドウ表示
    /// </summary>
    public void touchReactionObjInfo() {

		Transform trans = this.transform;
		nguiInfoWinData touchData = new nguiInfoWinData ();
		touchData.objType = nguiInfoWinData.ObjType.ObjModel;
		touchData.goalPos = trans.position;
		touchData.objId = m_map.id;

		// The scenario trigger fires before the map master check, so it fires even for objects the
		// master lacks.
		SingletonMonoBehaviour<ScenarioMng>.instance.CallTrigger (Scenario.TRIGGER_TYPE.OBJECT_TOUCH, touchData.objId);
		objMap map = SingletonMonoBehaviour<dbObjMap>.instance.Get (touchData.objId);
		if (map == null) {
			// mapdata.masterにない物はここで終了
			return;
		}

		int partyNum = GetPartyNum(touchData.objId);

        objKind kind = GetKind();

		// FloatBase, treasurebox01 and party objects never open the info window.
		if (kind.id == "FloatBase" || kind.id == "treasurebox01" || 0 < partyNum) {
            return;
        }
        else
        {
            bool timeMove = true;
            // ラベルＩＤ
            touchData.msgId = GetLabelID();

            // 移動中は情報ウィンドウを表示しない
            nav.navRouteUser info = SingletonMonoBehaviour<navMng>.instance.GetUser(1);
            // The window opens only when the user is not travelling and drop pins are enabled.
            // Either condition alone suppresses it.
            if (info.IsTravel() == true)
            {
                timeMove = false;
            }

            // ドロップピン設置制限
            if (SingletonMonoBehaviour<earthUI>.instance.enableDropPin == false) {
                timeMove = false;
            }

            if (timeMove)
            {
                euiObjInfo info2 = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiObjInfo>();
                if (info2 != null)
                {
                    info2.Disp(this, touchData);
                }
            }
        }
	}

	/// <summary>
	/// 遺跡専用？
	/// </summary>
	/// <returns>true</returns>
	/// <c>false</c>
	public bool IsTerrainLight() {
		// The check is a case-sensitive substring match. For example, "mon0000a_c1" contains "mon"
		// and gets false, while ids without "Hero" or "mon" get terrain lighting.
		if (m_kind.id.Contains ("Hero") || m_kind.id.Contains ("mon")) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// アニメイベントを強制更新する
    /// </summary>
    public void ForceUpdateAnimEvent() {
        // Levels that have no anim event, such as TERRAIN_CLOSE models or levels not yet built,
        // are skipped.
        if(m_lodAnimEvent != null) {
            for(int i = 0, count = m_lodAnimEvent.Length; i < count; i++) {
                objAnimEvent animEvent = m_lodAnimEvent[i];
                if(animEvent != null) {
                    // ※GameObject非アクティブだとコルーチンが動かないので強制突入
                    animEvent.ForceUpdateObjFade();
                }
            }
        }
    }


    /// <summary>
    /// タッチ時の飛び跳ね処理開始
    /// </summary>
    public void poyonStart() {
        poyonFunc = true;
        // The bounce starts at a phase of 90 degrees with the scale reset to 1, so the first frame
        // is near the peak of the sine.
        poyonTime = 90.0f;
        transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
    }

    /// <summary>
    /// タッチ時の飛び跳ね処理更新
    /// </summary>
    public void poyonUpdate(float t) {
        if(poyonFunc) {
            var vec = transform.localScale;
            // The phase moves 24 degrees per 1/60 s. Going from 90 to 720 takes about 26 frames,
            // or about 0.44 s, after which the scale is reset to exactly 1.
            poyonTime += 24.0f * t / 0.016667f;
            if(poyonTime >= 720.0f) {
                poyonFunc = false;
                transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
            } else {
                // The factor is 1 + 0.3 × (720 − phase)/720 × sin(phase); at phase 90 it is 1 +
                // 0.3 × 0.875 = 1.2625. It multiplies the current scale, not a base of 1, so its
                // effect compounds from frame to frame until the final reset.
                var randd = 1.0f + 0.3f * (720.0f - poyonTime)/720.0f * Mathf.Sin(poyonTime * Mathf.Deg2Rad);
                transform.localScale = vec * randd;
            }
        }
    }

    /// <summary>
    /// 影
    /// </summary>
    private GameObject m_objShadow;

    /// <summary>
    /// プロジェクタ
    /// </summary>
    private Projector m_projector;

    /// <summary>
    /// 影を使用するか
    /// </summary>
    private bool m_bUseShadow = false;

    /// <summary>
    /// 影の大きさ
    /// </summary>
    private float m_shadowSize;

    /// <summary>
    /// 影のアルファ
    /// </summary>
    private float m_shadowAlpha;

    /// <summary>
    /// 影のマテリアル
    /// </summary>
    private Material m_shadowMaterial;

    /// <summary>
    /// 影の更新
    /// </summary>
    private void UpdateShadow()
    {
        // Nothing happens without a shadow object. The shadow is active only while alpha exceeds
        // 0.01. The material alpha is written only when it changed, and the projector size follows
        // the bouncing x scale.
        if(m_objShadow == null) {
            return;
        }
        float alpha = m_shadowAlpha;
        m_shadowAlpha = GetShadowAlpha(m_shadowAlpha);
        SetShadowActive(m_shadowAlpha > 0.01f);
        if(m_objShadow.activeSelf) {
            if(alpha != m_shadowAlpha) {
                GraphicsUtil.SetShadowAlpha( m_shadowMaterial, m_shadowAlpha );
            }
            m_projector.orthoGraphicSize = m_shadowSize * transform.localScale.x;
        }
    }

    /// <summary>
    /// 影を使用するか
    /// </summary>
    /// <returns>`true` if this instance is use shadow; otherwise, `false`.</returns>
    private bool IsUseShadow()
    {
		return true;
    }

    /// <summary>
    /// 影の表示設定
    /// </summary>
    /// <param name="flag">If set to <c>true</c> flag.</param>
    private void SetShadowActive(bool flag)
    {
        if(m_objShadow.activeSelf != flag) {
            m_objShadow.SetActive(flag);
        }
    }

    /// <summary>
    /// 影の濃度目標値を取得
    /// </summary>
    /// <returns>The alpha.</returns>
    private float GetShadowAlpha( float alpha )
    {
        // Alpha moves 3 per second toward 1 within 10 units of the camera (squared distance
        // compared with 100) and toward 0 beyond, clamped to 0–1. For example, at 60 fps it gains
        // about 0.05 per frame. Out of view it drops straight to 0.
        Vector3 groundPos = transform.position;
        if(IsInViewVolume()) {
		    float sqrDistance = (groundPos - AppTerrainUtil.camPos).sqrMagnitude;
            float farDistance = 10.0f;
            float dalpha = Time.deltaTime * 3.0f;
            if(sqrDistance <= farDistance * farDistance) {
                alpha += dalpha;
            } else {
                alpha -= dalpha;
            }
            return Mathf.Clamp01(alpha);
        }
        return 0.0f;
    }

    /// <summary>
    /// アバター
    /// </summary>
    private AvatarModel m_avatarModel;
    
    /// <summary>
    /// アバター情報を設定する
    /// </summary>
    public void SetupAvatarModel() {
    	// The avatar is parented to the cache's transform and set to walk. A missing avatar leaves
    	// the rest unset.
    	m_avatarModel = SingletonMonoBehaviour<AvatarMng>.instance.GetAvatar(m_kind.id);
    	if(m_avatarModel == null) {
    		return;
    	}
        m_avatarModel.SetFieldParent( m_cacheObjUnit.transform );
        m_avatarModel.SetMotionID(AvatarModel.TRANSPORTER_ID.WALK);
    }

    #region Scale

    /// <summary>
    /// 見え方ラベル
    /// </summary>
    public euiMapObj m_label;

    /// <summary>
    /// カメラとの距離
    /// </summary>
    public float m_distance;

    /// <summary>
    /// 拡縮処理（今は見え方ラベル処理も含む）
    /// </summary>
    /// <returns><c>true</c>, if scale was updated, <c>false</c> otherwise.</returns>
    /// <param name="disp">Disp.</param>
    /// <param name="scale">Scale.</param>
    /// <param name="anim">Animation.</param>
    private bool UpdateScale(Transform disp, entityObjScale scale, objAnimEvent anim, CacheObjThis m_objThis, ref Quaternion beforeLocalRot, ref float preZOffset, ref float offsetScale, bool replaceLabel, bool longLife)
    {
        // Returns whether the LOD object is active after this frame's update. A missing holder or
        // scale entry gives false with no changes made.
        if(disp == null || scale == null) {
            return false;
        }

        // 情報
        objMap map = GetMap();

        // マップ書き換えデータはフィールド以下で見え方ラベル確認処理ではオフ
        bool isFixedScale = false;
        bool isBillboardY = false;
        bool isBillboard = false;
        bool isScale = false;

        float disMin = scale.disMin;
        float disMax = scale.disMax;
        float disMinH = scale.disMinH;
        float disMaxH = scale.disMaxH;
        float disCutin = scale.disCutin;
        float disCutoff = scale.disCutoff;
        float disCutinH = scale.disCutinH;
        float disCutoffH = scale.disCutoffH;

        // MIN_MAX_INS and ONESCALE take the fixed-scale path, and BILLBOARD and BILLBOARDY take
        // the scaling and rotating path. Any other type only gets the activation check and a z
        // offset of 0.
        switch( scale.type ) {
        case (int)eSCALETYPE.MIN_MAX_INS:
            // 1px基準の拡縮
            isFixedScale = true;
            break;
        case (int)eSCALETYPE.BILLBOARD:
            // ビルボード
            isScale = true;
            isBillboard = true;
            break;
        case (int)eSCALETYPE.BILLBOARDY:
            // Yビルボード
            isScale = true;
            isBillboardY = true;
            break;
		case (int)eSCALETYPE.ONESCALE:
			// 1拡縮基準のみ
			isFixedScale = true;
			break;
        }

        objMng m_manager = SingletonMonoBehaviour<objMng>.instance;
        
        Transform camera = m_objCamera.transform;

        float distobjToCam = m_distance;

        float camPosZ =  camera.localPosition.z;

        float camPos = camPosZ;
        float zOffset = scale.zoffsetMin;
        float zOffsetL = scale.zoffsetMax;
        // The camera parent's pitch picks between top-view and side-view values. In FieldMission
        // it is forced to 90, which is past either limit and so uses the side values.
        float camAngle = camera.parent.localEulerAngles.x;
        float angleParam = 1.0f;

        // baseobj取得
        GameObject lodObject = disp.gameObject;

        // 見え方ラベル用切り替え
        if (SingletonMonoBehaviour<Switcher>.instance.nowMode == Switcher.Mode.FieldMission)
        {
            camAngle = 90f;
        }


        // 見え方ラベル表示以下処理
        if( isScale ) {
            if (isBillboardY || isBillboard)
            {
                // BILLBOARDY uses the serialized camMax as its limit, and BILLBOARD a fixed 68.
                // Between 0 and the limit, each range blends from its base value toward its H
                // value by (1 − m_angleParam). For example, angleParam 0.25 with disMin 10 and
                // disMinH 30 gives 10 + 20 × 0.75 = 25.
                float angleLimit = isBillboardY ? camMax : 68f;
                if (camAngle < 0f)
                {
                    // カメラ真上（スキップ）
                }
                else if (camAngle < angleLimit)
                {
                    angleParam = m_manager.m_angleParam;
                    zOffsetL = zOffset + (zOffsetL - zOffset) * angleParam;
                    // camPos blends the camera's local z toward the real object distance. Side
                    // views therefore test distances against the true distance rather than the
                    // zoom value.
                    camPos = camPosZ + (distobjToCam - camPosZ) * (1 - angleParam);
                    disMin = disMin + (disMinH - disMin) * (1 - angleParam);
                    disMax = disMax + (disMaxH - disMax) * (1 - angleParam);

                    // Cut distances use the manager's interpolation curve instead of the linear
                    // weight, so they can change at a different rate than the scale range.
                    disCutin = disCutin + (disCutinH - disCutin) * (1 - m_manager.m_lodInterpolation.Evaluate( 1f - angleParam));
                    disCutoff = disCutoff + (disCutoffH - disCutoff) * (1 - m_manager.m_lodInterpolation.Evaluate(1f - angleParam));
                }
                else
                {
                    // カメラ真横
                    angleParam = 0.0f;
                    zOffsetL = zOffset;
                    camPos = distobjToCam;
                    disMin = disMinH;
                    disMax = disMaxH;
                    disCutin = disCutinH;
                    disCutoff = disCutoffH;
                }
            }
        }

        if( isScale || isFixedScale ) {
            // 非表示範囲・表示範囲チェック（フォーカスオン中は常に表示）
            bool isDraw = true;
			float scaleRate = 0.0f;
			Vector3 scale1 = Vector3.one;
            // Below disMin the scale is 1. Between disMin and disMax it rises linearly to
            // disMax/disMin, and beyond it is held there. For example, disMin 10, disMax 40 and
            // camPos 25 gives 1 + 3 × 0.5 = 2.5, and the cap is 4. FieldMission keeps scale 1.
            if(SingletonMonoBehaviour<Switcher>.instance.nowMode != Switcher.Mode.FieldMission )
            {
                if (camPos < disMin)
                {
                    scaleRate = 1f;
                }
                else if (camPos < disMax)
                {
                    // min-max間補正(極小固定)
                    scaleRate = 1f + (((disMax / disMin) - 1f) * ((camPos - disMin) / (disMax - disMin)));
					scale1 *= scaleRate;
                }
                else
                {
                    scaleRate = (1f + (((disMax / disMin) - 1f)));
					scale1 *= scaleRate;
                }
            }
			if (disp.localScale != scale1) {
				disp.localScale = scale1;
			}


            // Outside the cut-in/cut-off range the LOD is hidden unless longLife keeps it. A
            // pending delete always hides it.
            if( (camPos < disCutin)||(disCutoff < camPos) ) {
                if(longLife == false) {
                    isDraw = false;
                }
            }

            if( m_bDelete ) {
                isDraw = false;
            }
            
            if( isDraw ) {

                // アニメ表示
                if( anim && !anim.objFade.IsDisp() ) {
                    if(map.discovery == (int)eDISCOVERY.HIDDEN || map.discovery >= (int)eDISCOVERY.DISCOVERY) {
                        if ( isBillboardY ) {
                            anim.objFade.Disp(OnEndFade,true,1.0f);
                            offsetScale = 5.0f;
                            preZOffset = -1.0f;
                        } else {
                            anim.objFade.Disp(null,true,1.0f);
                            // Animal animators are advanced by a random 0–10 s so that copies of
                            // the same model do not move in step.
                            if(CheckAttribute((int)eOBJ_ATTRIBUTE.ANIMAL)) {
                                Animator[] anims = lodObject.GetComponentsInChildren<Animator>();
                                foreach(Animator a in anims) {
                                    a.Update(Random.Range(0.0f, 10.0f));
                                }
                            }
                        }
                        // Resetting the stored rotation makes the rotation step below write the
                        // holder's rotation again after activation.
                        if(lodObject.activeSelf == false) {
                            beforeLocalRot = Quaternion.identity;
                            lodObject.SetActive(true);
                        }
                    }

                    // 見え方アイコン
                    if( m_label != null && replaceLabel ) {

                        // LOD 0 takes the label with no offset and LOD 1 with −0.002. The label
                        // moves to whichever of the two most recently started a fade-in.
                        if(m_lodObj[0] && disp == m_lodObj[0].transform) {
                            m_label.offsetY = 0f;
                        } else if(m_lodObj[1] && disp == m_lodObj[1].transform) {
                            m_label.offsetY = -0.002f;
                        }
                        m_label.objParent = disp;
                    }

                    UpdateExtendObjects();
                }

            } else {
                // アニメ消去
                if( anim && anim.objFade.IsDisp() ) {
                    if ( isBillboardY ) {
                        anim.objFade.Disp(OnEndFade,false,1.0f);
                        offsetScale = 5.0f;
                        preZOffset = -1.0f;
                    } else {
                        anim.objFade.Disp(null,false,1.0f);
                    }
				} else if(lodObject.activeSelf) {
					lodObject.SetActive(false);
				}
            }


        // 見え方ラベル表示以下処理
        } else {
            zOffsetL = 0;
        }

        // Inactive models skip rotation and z-offset work and report false.
        if (!lodObject.activeSelf ) {
            return false;
        }


        Transform thisT = m_this.transform;


        float angleYLimit = scale.anglePitch;
        float angleMin = scale.angleDisMin;
        float angleMax = scale.angleDisMax;

        // 見え方ラベル表示以下処理
        if( isScale ) {

            Quaternion local = Quaternion.identity;

            Matrix4x4 matW2B;
            Vector3 dirWLObjToCamForUpVector;

            // Fixed objects compute the parent's world-to-local matrix and up direction once and
            // keep them on the unit, shared by all LOD levels. Other objects recompute them every
            // call.
            if(map.fixture) {
                if( !m_calculated ) {
                    m_matThisW2L = thisT.parent.worldToLocalMatrix;
                    m_dirObjToUp = thisT.parent.TransformDirection( Vector3.up );
                    m_calculated = true;
                }
                matW2B = m_matThisW2L;
                dirWLObjToCamForUpVector = m_dirObjToUp;
            } else {
                matW2B = thisT.parent.worldToLocalMatrix;
                dirWLObjToCamForUpVector = thisT.parent.TransformDirection( Vector3.up );
            }


            if( isBillboardY )
            {
                // カメラからオブジェクトに向かうベクトル計算
                Vector3 dirDownTmp0 = m_manager.m_ldirCamToDown;
                // The manager's camera-down direction is projected onto the parent's XZ plane, and
                // its yaw is measured from +Z. The cross product's y equals the direction's x,
                // which gives the sign. For example, (1,0,0) gives +90 and (−1,0,0) gives −90.
                Vector3 dirDownTmp1 = matW2B.MultiplyVector(dirDownTmp0);
                dirDownTmp1.y = 0.0f;
                dirDownTmp1 = dirDownTmp1.normalized;

                float angleTmp0 = Mathf.Acos( Vector3.Dot( Vector3.forward, dirDownTmp1 ) ) * Mathf.Rad2Deg;
                Vector3 axisTmp0 = Vector3.Cross( Vector3.forward, dirDownTmp1 ).normalized;
                if( axisTmp0.y < float.Epsilon ) {
                    angleTmp0 = -angleTmp0;
                }
                Vector3 dirWNLNow = m_manager.m_axisPitch;
                dirWNLNow = matW2B.MultiplyVector( dirWNLNow );


                // The tilted pose is the camera-down yaw followed by a pitch of anglePitch about
                // the manager's pitch axis in parent space.
                Quaternion rotBillTmp0 = Quaternion.AngleAxis( angleYLimit, dirWNLNow ) * Quaternion.AngleAxis( angleTmp0, Vector3.up );

                // ---------------------------
                Vector3 dirWLObjToCamTmp0 = (camera.position - ( thisT.parent.position ));
                Vector3 dirWLObjToCamTmp1 = matW2B.MultiplyVector(dirWLObjToCamTmp0);
                dirWLObjToCamTmp1.y = 0.0f;
                dirWLObjToCamTmp1 = dirWLObjToCamTmp1.normalized;

                // The same signed-yaw method aims the model at the camera position, in the
                // parent's horizontal plane.
                float angleTmp1 = Mathf.Acos( Vector3.Dot( Vector3.forward, dirWLObjToCamTmp1 ) ) * Mathf.Rad2Deg;
                Vector3 axisTmp1 = Vector3.Cross( Vector3.forward, dirWLObjToCamTmp1 ).normalized;
                if( axisTmp1.y < float.Epsilon ) {
                    angleTmp1 = -angleTmp1;
                }
                Quaternion rotFaceToObj = Quaternion.AngleAxis( angleTmp1, Vector3.up );

                Vector3 localCameraNormal = -Vector3.forward; // Z-反転

                dirWLObjToCamForUpVector = m_manager.m_camW2L.MultiplyVector(dirWLObjToCamForUpVector);
                // This is the angle between the object's up direction in camera space and the
                // reversed camera forward. Acos returns NaN if rounding pushes the dot product
                // outside −1..1, so NaN is treated as 0.
                float angleOUpToV = Mathf.Acos( Vector3.Dot(localCameraNormal , dirWLObjToCamForUpVector) ) * Mathf.Rad2Deg;
                if(float.IsNaN(angleOUpToV)) { angleOUpToV = 0.0f; }

                Vector3 dirWNLNow2 = m_manager.m_axisPitch;
                dirWNLNow2 = matW2B.MultiplyVector( dirWNLNow2 );
                if( angleOUpToV < 90.0f ) {
                    // Below 90 degrees the result is slerped from the tilted pose toward the
                    // face-camera yaw by angle/90. For example, 45 degrees lands halfway; 90 and
                    // above face the camera only.
                    local = Quaternion.Slerp(rotBillTmp0, rotFaceToObj, angleOUpToV/90.0f);
                } else {
                    // Z－Yビルボード
                    local = rotFaceToObj;
                }
            } else if( isBillboard )
            {
	            Vector3 localCameraNormal = -Vector3.forward; // Z-反転

	            dirWLObjToCamForUpVector = m_manager.m_camW2L.MultiplyVector(dirWLObjToCamForUpVector);
	            float angleOUpToV = Mathf.Acos( Vector3.Dot(localCameraNormal , dirWLObjToCamForUpVector) ) * Mathf.Rad2Deg;
	            if(float.IsNaN(angleOUpToV)) { angleOUpToV = 0.0f; }

	            Vector3 dirWNLNow3 = m_manager.m_axisPitch;
	            dirWNLNow3 = matW2B.MultiplyVector( dirWNLNow3 );
	            if( angleOUpToV < 90.0f ) {
                    // The tilt is 0 below angleDisMin and scales linearly up to anglePitch at
                    // angleDisMax. For example, anglePitch 30 at the midpoint gives 15. With a
                    // view angle of 45 and angleParam 1, the final tilt is 15 × 0.5 = 7.5 degrees
                    // about the pitch axis, added to the map's yaw.
                    if ( (camPos < angleMin ) ) {
                        angleYLimit = 0.0f;
                    } else if (camPos < angleMax) {
                        angleYLimit *= (camPos - angleMin) / ( angleMax - angleMin);
                    }
	                // Z－Yビルボード
	                float correct = angleYLimit * (1f-(angleOUpToV/90.0f)) * angleParam;
	                local = Quaternion.AngleAxis( correct, dirWNLNow3) * Quaternion.AngleAxis( map.rot.y, Vector3.up );
	            } else {
	                // Z－Yビルボード
	                local = Quaternion.AngleAxis( map.rot.y, Vector3.up );
	            }
            }

            // The holder's rotation is written only when it changed. The unit's own local rotation
            // is held at identity so that the holder alone carries the billboard rotation.
            if( beforeLocalRot != local ) {
                beforeLocalRot = local;
                disp.localRotation = local;
            }
            if(thisT.localRotation != Quaternion.identity) {
                thisT.localRotation = Quaternion.identity;
            }

        // 見え方ラベル処理
        } else if ( isFixedScale ) {

            // 拡縮基準为
            float scaleRate = 0.0f;
            // For fixed-scale types the offset moves from zoffsetMax toward zoffsetMin as the
            // pitch rises. For example, pitch 0 gives zoffsetMax, and pitch 34 with camMax 68
            // gives the midpoint. At or beyond camMax, zoffsetMax is kept.
            if(camAngle < 0.0f) {
                // カメラ真上
                zOffsetL = zOffset;
            } else if(camAngle < camMax) {
                scaleRate = 1.0f - camAngle / camMax;
                zOffsetL = zOffset + (zOffsetL - zOffset) * (scaleRate);
            } else {
                // カメラ真横
                zOffsetL = zOffsetL;
            }
        }

        // The offset is multiplied by offsetScale, which is 5 during a BILLBOARDY fade and 1
        // otherwise. It is written to the cached materials only when the product changed.
        float zOff = zOffsetL*offsetScale;
        if( preZOffset != zOff ) {
            preZOffset = zOff;
            GraphicsUtil.SetZOffset( m_objThis.materials, zOff );
        }

        return lodObject.activeSelf;
    }

    /// <summary>
    /// Called when [end fade].
    /// </summary>
    private void OnEndFade()
    {
        // Ending any one fade resets the z-offset multiplier of every LOD level, not just the one
        // that faded.
        for( int i = 0 ; i < m_kind.lodNum ; i++ ) {
            m_offsetScale[i] = 1;
        }
    }
    #endregion

    /// <summary>
    /// 発見していないオブジェクトにシェーダーをセットする
    /// </summary>
    public void SetDefaultShader() {
        // Only levels whose materials were cached, which happens on reaching LOD IDLE, get their
        // shaders reset.
        for( int i = 0 ; i < m_kind.lodNum ; i++ ) {
            if( m_lodObjThis[i] != null && m_lodObjThis[i].materials != null ) {
                GraphicsUtil.SetShaderFromMaterialName( m_lodObjThis[i].materials, IsTerrainLight() );
            }
        }
    }

    /// <summary>
    /// オブジェクトに未発見オーラを纏わせる処理
    /// </summary>
    public void SetDiscoveryShader() {
        for( int i = 0 ; i < m_kind.lodNum ; i++ ) {
            if( m_lodObjThis[i] != null && m_lodObjThis[i].materials != null ) {
                GraphicsUtil.SetShaderOnDiscovery( m_lodObjThis[i].materials );
            }
        }
    }

    /// <summary>
    /// LODの表示OBJのShaderを置き換える
    /// </summary>
    public void SetEmissionShader() {
        if(m_lodObj == null) {
            return;
        }
        // Every LOD level is passed to the emission swap, including levels whose display object is
        // null.
        for( int i = 0 ; i < m_kind.lodNum ; i++ ) {
            GraphicsUtil.SetEmissionShader(m_lodObj[i]);
        }
    }

	private void TransBillboard () {
	}

	/// <summary>
	/// ミッションが変更になった時の処理
	/// </summary>
	public void AfterMissionClear() {
		// Only ON_MISSION_BUILD objects change shader on mission clear. Others keep the shader
		// chosen when their LOD was built.
		if(CheckAttribute((int)eOBJ_ATTRIBUTE.ON_MISSION_BUILD)) {
            SetEmissionShader();
		}
	}

	/// <summary>
	/// リセット対象
	/// </summary>
	public class ResetableUtil : Resetable {

		/// <summary>
		/// 呼ばれる前に実行する処理 各クラスで実装すること
		/// </summary>
		public override void OnStartScene_Impl() {

			// ランタイム初期化
			ObjectLayer = 0;
        }

        /// <summary>
        /// 終了時の処理。各クラスで実装すること
        /// </summary>
        public override void OnEndScene_Impl() {

		}

	}
}
