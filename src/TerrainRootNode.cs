/*
 * Manages one terrain root: it builds a per-level table whose cell size halves at each LOD level,
 * loads the top node, and on each update decides which finer nodes to generate or release around
 * the camera's look point. Nodes queue themselves through RequestGenerate into genNodeList, and
 * Cor_GenerateTerrain sorts that queue with compare and loads only its first node per call.
 * loadStateTopNode and loadStateOtherNode keep root loading, node loading and LOD selection from
 * overlapping. Mode requests go through SetTerrainMode: the NORMAL coroutines reload the normal
 * map and root node, SIMPLE releases them, and loadingTerrainMode and loadingModeState report
 * progress. The material builders wait for the initialized flag set by LoadData, load textures
 * from asset bundles with per-key request counts, share bake maps through dataCache, and report
 * texture loads and releases to memoryCounter and the updater.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class TerrainRootNode : MonoBehaviour {
    /// <summary>
    /// Hooks the scene lifecycle: starting a scene does nothing, and ending one calls the static
    /// UnloadAllNormalMap, which needs no root node instance.
    /// </summary>
    public class ResetableUtil : Resetable {
        public ResetableUtil() : base() { }

        public override void OnStartScene_Impl() {}
        public override void OnEndScene_Impl() {
            UnloadAllNormalMap();
        }
    }

    /// <summary>
    /// Shared by loadStateTopNode and loadStateOtherNode. Loading marks a coroutine in progress
    /// that the other loaders wait on or skip, and Finished is set when it completes.
    /// </summary>
    public enum LoadState {
        None = 0,
        Loading = 1,
        Finished = 2,
    }

    /// <summary>
    /// FindCache is handed the collider GameObject and keeps its MeshCollider, which is null when
    /// the object has none.
    /// </summary>
    private class ColliderCache : NCache.ObjCache {
        public ColliderCache() : base() { }

        public MeshCollider meshCollider {
            get;
            private set;
        }
        override protected void FindCache(GameObject go)
        {
            meshCollider = go.GetComponent<MeshCollider>();
        }
    }

    /// <summary>
    /// Pairs the first ExternalRequest made for a texture key with the number of
    /// LoadTextureFromAssetBundle calls that used that key. MyDestroy_ChildTerrainNode decrements
    /// the count and drops the holder once it reaches zero.
    /// </summary>
    private class ReqHolder {
        public ExternalRequest req = null;
        public int count = 0;
    }

    /// <summary>
    /// Mirrors memoryCounter.totalMemory after every load or release message, and is serialized so
    /// the current total is visible in the inspector.
    /// </summary>
    [SerializeField] private int debugUsingMemory = 0;

    [HideInInspector]
    public TerrainUpdater updater;

    public earthUI earthui;
    public TerrainBaseInfo baseInfo;
    /// <summary>
    /// Reads the work buffer from the TerrainUpdater singleton rather than from the updater field,
    /// so it is valid even before Initialize assigns updater.
    /// </summary>
    public GenerateTerrainMesh.Work generateMeshWork
    {
        get
        {
            return SingletonMonoBehaviour<TerrainUpdater>.instance.generateMeshWork;
        }
    }

    public Vector3[] generateMeshWorkVertices
    {
        get
        {
            return SingletonMonoBehaviour<TerrainUpdater>.instance.generateMeshWorkVertices;
        }
    }

    /// <summary>
    /// Reads the same updater field as generateMeshWork, so the top mesh and other meshes share one
    /// work buffer.
    /// </summary>
    public GenerateTerrainMesh.Work generateTopMeshWork
    {
        get
        {
            return SingletonMonoBehaviour<TerrainUpdater>.instance.generateMeshWork;
        }
    }

    /// <summary>
    /// Returns the same vertex array as generateMeshWorkVertices.
    /// </summary>
    public Vector3[] generateTopMeshWorkVertices
    {
        get
        {
            return SingletonMonoBehaviour<TerrainUpdater>.instance.generateMeshWorkVertices;
        }
    }

    //! for debug
    private void EW_debugUsingMemory()
    {
        if (0 <= debugUsingMemory)
        {
        }
    }
    /// <summary>
    /// Initialize sets this to false. CheckViewVolume sets it from a sphere test followed by a
    /// line-of-sight test.
    /// </summary>
    public bool isInViewVolume { get; private set; }
    public bool objInitialized {get;private set;}
    /// <summary>
    /// Loading while Cor_GenerateRootNode runs. Cor_GenerateTerrain does not start top-node
    /// loading.
    /// </summary>
    public LoadState loadStateTopNode { get; private set; }
    /// <summary>
    /// Loading while Cor_GenerateTerrain runs. CalcLODLevel returns early and Cor_GenerateRootNode
    /// waits while it holds this value.
    /// </summary>
    public LoadState loadStateOtherNode { get; private set; }
    public TerrainLevelInfo[] levelInfo;
    public TerrainNode topNode;
    private GameObject paperLand;
    public MemoryCounter memoryCounter = new MemoryCounter();
    public Transform transWL;
    public Transform transNL;
    public Transform transCullWL;
    public Transform transCullNL;
    public Transform transCullTrans;

    public GameObject goCollider;
    public bool isAssetCompletely {
        get
        {
            return SingletonMonoBehaviour<TerrainUpdater>.instance.isAssetCompletely;
        }
    }

    public Transform   nodeParent;
    public TerrainObjectMng objMng;
    public Transform   treeParent;
    public Texture2D[] splatMaps;
    public Texture2D normalMap;
    public Texture2D outlineMap;
    public bool        forceLoadMinLODLevel;
    public bool        forceLoadMaxLODLevel;

    /// <summary>
    /// MeshFilter of the hidden "Collision" object created in Cor_GenerateRootNode. Together with
    /// the two arrays below it is the input to RaycastFast.
    /// </summary>
    private MeshFilter duplicatedTopMesh;
    private Vector3[] duplicatedTopMeshVertices;
    private int[] duplicatedTopMeshTriangles;

    /// <summary>
    /// memoryCounter.Add returns the size it recorded for obj, and that same size is added to the
    /// updater's total, so the local and global counters stay in step. Each call should be matched
    /// by one SendReleaseMessage for the same object.
    /// </summary>
    public void SendLoadMessage(object obj)
    {
        int mem_size = memoryCounter.Add(obj);
        debugUsingMemory = memoryCounter.totalMemory;
        SingletonMonoBehaviour<TerrainUpdater>.instance.AddMemory(mem_size);
    }
    /// <summary>
    /// Mirror of SendLoadMessage: the size memoryCounter reports for obj is removed from both the
    /// local and the updater totals.
    /// </summary>
    public void SendReleaseMessage(object obj)
    {
        int mem_size = memoryCounter.Remove(obj);
        debugUsingMemory = memoryCounter.totalMemory;
        SingletonMonoBehaviour<TerrainUpdater>.instance.SubMemory(mem_size);
    }

    /// <summary>
    /// Delegates to the top node, which presumably sums its own subtree. Returns 0 when there is no
    /// top node.
    /// </summary>
    public int GetUsedMeshMemorySize() {
        if (topNode != null) {
            return topNode.GetUsedMeshMemorySize();
        }
        return 0;
    }

    /// <summary>
    /// Unity calls this when the component is destroyed, and MyDestroy then also destroys the
    /// parents of the nodes and trees.
    /// </summary>
    void OnDestroy()
    {
        MyDestroy();
    }
    private static void UnloadAllNormalMap()
    {
    }

    /// <summary>
    /// Must run before the LOD, material and culling methods, because it creates levelInfo and
    /// stores baseInfo and updater. The levelInfo array holds maxLodLevel + 1 entries.
    /// </summary>
    public void Initialize(TerrainBaseInfo _baseInfo, TerrainUpdater _updater)
    {
        _mainCamTrans = UnityEngine.Camera.main.transform;

        baseInfo = _baseInfo;
        updater = _updater;
        isInViewVolume = false;
        // levelInfo初期化
        levelInfo = new TerrainLevelInfo[baseInfo.maxLodLevel + 1];
        float meshSizeX = baseInfo.meshSizeX;
        float meshSizeZ = baseInfo.meshSizeZ;
        float trueSizeX = baseInfo.trueSizeX;
        float trueSizeZ = baseInfo.trueSizeZ;
        // Each level gets half the width and length of the level above. For example, meshSizeX
        // 1000 gives 1000 at level 0, 500 at level 1 and 250 at level 2, and the true sizes halve
        // the same way.
        for (int i = 0; i < levelInfo.Length; i++)
        {
            levelInfo[i] = new TerrainLevelInfo(i);
            levelInfo[i].terrainWidth      = meshSizeX;
            levelInfo[i].terrainLength     = meshSizeZ;
            levelInfo[i].terrainTrueWidth  = trueSizeX;
            levelInfo[i].terrainTrueLength = trueSizeZ;
            meshSizeX *= 0.5f; meshSizeZ *= 0.5f;
            trueSizeX *= 0.5f; trueSizeZ *= 0.5f;
        }

        // The CamJoint object is optional, so _camJointTrans stays null when the scene has none.
        GameObject goCamJoint = GameObject.Find("/CamJoint");
        if (null != goCamJoint) {
            _camJointTrans = goCamJoint.transform;
        }

        if (null == this.earthui) {
            this.earthui = SingletonMonoBehaviour<earthUI>.instance;
        }

        {
            // Moves the culling transform back along z by the planet radius. GetCullingCenter
            // returns its position, so culling and LOD distance are measured from there.
            Vector3 localPos = transCullTrans.localPosition;
            localPos.z = -SingletonMonoBehaviour<Scene>.instance.m_planetEntity.radius;
            transCullTrans.localPosition = localPos;

            colliderCache.Initialize(this.goCollider);
            // Multiplies the existing scale, so running Initialize a second time would scale the
            // collider again.
            goCollider.transform.localScale *= AppConstParam.EARTH_RADIUS_SCALE_FACTOR;
        }

        // Lifts the tree parent to the ground height of the current layer. This needs updater,
        // which is assigned above.
        Vector3 loc = treeParent.localPosition;
        loc.z = GetLayerParam().groundHeight;
        treeParent.localPosition = loc;

        // 初期化完了
        status.SetState(Status.State.RUN);
    }

	// どこかのタイミングでObjMngは動いてもよいのでそれを管理
	public bool runObjMng { get; private set; }

	/// <summary>
	/// Only the first call starts SetupObjectMng, and later calls return null. runObjMng is never
	/// cleared in this class, so object management cannot be turned off again here.
	/// </summary>
	public Coroutine SetEnableRunObjMng()
	{
		if(!runObjMng){
			runObjMng = true;
			return CoroutineMng.Start(SetupObjectMng());
		}
		return null;
	}


    /// <summary>
    /// Guards SetupObjectMng against a second concurrent run while the first is still waiting on
    /// objMng.Initialize.
    /// </summary>
    bool isObjMngRunning = false;
    //! オブジェクト配置やキャラ再生成
    public IEnumerator SetupObjectMng()
    {
        if(!runObjMng){
            yield break;
        }
        if (isObjMngRunning)
        {
            yield break;
        }

        if (objInitialized)
        {
            yield break;
        }

        isObjMngRunning = true;
        this.objMng = gameObject.AddComponent<TerrainObjectMng>();
        yield return SingletonMonoBehaviour<TerrainUpdater>.instance.StartCoroutine(objMng.Initialize(this));
        SendLoadMessage(this.objMng);
        objInitialized = true;
        isObjMngRunning = false;
    }

	//! RecreateLOD可能になると、カメラ除去範囲、オブジェクト配置BBは再セットされる
    public IEnumerator ReSetupObjectMng()
    {
        if (!runObjMng)
        {
            yield break;
        }

        yield return SingletonMonoBehaviour<TerrainUpdater>.instance.StartCoroutine(objMng.ReInitialize());
        objInitialized = true;
    }

    /// <summary>
    /// Registers the node in the table for its LOD level and hangs its transform under nodeParent.
    /// MyDestroy destroys nodeParent, so every node added here is destroyed along with the root.
    /// </summary>
    public void AddNode(int lodlevel, Transform trans, TerrainNode node)
    {
        levelInfo[lodlevel].Add(node);
        Util.SetParent(nodeParent, trans);
    }

    /// <summary>
    /// CalcLODLevel rebuilds these two lists only when CheckUpdate reports a change. On other
    /// frames the previous contents are processed again.
    /// </summary>
    private List<TerrainNode> withinNodeList = new List<TerrainNode>();
    private List<TerrainNode> withoutNodeList = new List<TerrainNode>();
    /// <summary>
    /// Queue filled by RequestGenerate and drained one node per Cor_GenerateTerrain call.
    /// </summary>
    public List<TerrainNode> genNodeList = new List<TerrainNode>();

    /// <summary>
    /// Loads the top node and shows it. A second call while the first is loading returns at once,
    /// and the node load waits frame by frame until other-node generation finishes, so the two
    /// loaders never run together.
    /// </summary>
    public IEnumerator Cor_GenerateRootNode()
    {
        if (loadStateTopNode == LoadState.Loading) { yield break; }

        while (loadStateOtherNode == LoadState.Loading) { yield return null; }

        loadStateTopNode = LoadState.Loading;
        Coroutine cor = CoroutineMng.Start(topNode.cor_Load(topNode.info));
        if (null != cor) { yield return cor; }

        topNode.OnStartDraw();
        topNode.drawObject.renderer.enabled = true;
        // The collision object is created only once and reused. It sits under the grandparent of
        // the top node with the parent's local position and rotation, and stays inactive, so it
        // serves only as a mesh holder for RaycastFast.
        if (null == this.goCollision) {
            GameObject go = new GameObject(
                "Collision",
                new System.Type[]{ typeof(MeshFilter), typeof(MeshRenderer) });
            go.transform.parent = topNode.transform.parent.parent;
            go.transform.localPosition = topNode.transform.parent.localPosition;
            go.transform.localRotation = topNode.transform.parent.localRotation;
            MeshFilter mf = go.GetComponent<MeshFilter>();
            this.duplicatedTopMesh = mf;
            go.SetActive(false);
            this.goCollision = go;
        }
        ReCacheColliderMesh();

        loadStateTopNode = LoadState.Finished;
    }

    private GameObject goCollision = null;

    /// <summary>
    /// NONE after SIMPLE mode, LOAD_START while SetTerrainMode_NORMAL_MIN runs, LOADED_Minimum once
    /// the normal map and root node are back, and LOADED after SetTerrainMode_NORMAL_MAX or
    /// LoadData.
    /// </summary>
    public enum LoadingModeState
    {
        NONE,
        LOADED,
        LOAD_START,
        LOADED_Minimum,
    }
    public LoadingModeState loadingModeState { get; private set; }


    /// <summary>
    /// nowMode is updated as soon as a switch starts, not when it finishes. latestRequestMode is
    /// reapplied by MyUpdate every frame.
    /// </summary>
    private TerrainUpdater.TerrainMode nowMode = TerrainUpdater.TerrainMode.NORMAL;
    private TerrainUpdater.TerrainMode latestRequestMode = TerrainUpdater.TerrainMode.NORMAL;

    // note: 状態が変化するまでの間にハマったステップを検出が必要なら使う
    private IEnumerator WaitForTerrainMode(bool minimumCoroutine)
    {
        if (minimumCoroutine)
        {
            while (loadingModeState != LoadingModeState.LOADED_Minimum
                && loadingModeState != LoadingModeState.LOADED)
            {
                yield return null;
            }
        }
        else
        {
            while (this.loadingTerrainMode)
            {
                yield return null;
            }
        }
    }
    /// <summary>
    /// Set when a mode switch starts and cleared by SetTerrainMode_NORMAL_MAX or
    /// SetTerrainMode_SIMPLE, so a NORMAL switch keeps it set through the whole MIN stage.
    /// </summary>
    private bool loadingTerrainMode = false;

    public bool IsLoadedMinimum()
    {
        return loadingModeState == LoadingModeState.LOADED_Minimum
            || loadingModeState == LoadingModeState.LOADED;
    }

	/// <summary>
	/// Storing the mode first means that a request made during another switch is retried by
	/// MyUpdate once the switch ends, even though this call only returns a wait coroutine.
	/// </summary>
	public Coroutine RequestTerrainMode(TerrainUpdater.TerrainMode mode, bool minimumCoroutine = true)
    {
        latestRequestMode = mode;
        return SetTerrainMode(mode, minimumCoroutine); 
    }

	/// <summary>
	/// During a running switch it returns a waiter instead of starting anything. Because nowMode
	/// starts as NORMAL, a first NORMAL request returns null and loads nothing; the NORMAL loading
	/// coroutines only run after a switch away from NORMAL.
	/// </summary>
	private Coroutine SetTerrainMode(
        TerrainUpdater.TerrainMode mode,
        bool minimumCoroutine = true)
    {
        if (this.loadingTerrainMode)
        {
            return this.StartCoroutine(WaitForTerrainMode(minimumCoroutine));
        }
        if (nowMode == mode)
        {
            return null;
        }
        this.loadingTerrainMode = true;

        Coroutine coroutine = null;
        switch (mode)
        {
            case TerrainUpdater.TerrainMode.NORMAL:
                // The minimum variant returns a coroutine that finishes at LOADED_Minimum while
                // the MAX stage runs on its own. The other variant finishes only after both
                // stages.
                if (minimumCoroutine)
                {
                    coroutine = CoroutineMng.Start(CorSetTerrainMode_NORMAL_MIN());
                }
                else
                {
                    coroutine = CoroutineMng.Start(CorSetTerrainMode_NORMAL_MAX());
                }
                break;
            case TerrainUpdater.TerrainMode.SIMPLE:
                coroutine = CoroutineMng.Start(SetTerrainMode_SIMPLE());
                break;
        }

        nowMode = mode;
        return coroutine;
    }

    private IEnumerator CorSetTerrainMode_NORMAL_MIN()
    {
        {
            Coroutine cor = CoroutineMng.Start(SetTerrainMode_NORMAL_MIN());
            if (cor != null)
            {
                yield return cor;
            }
        }

        // Started without being awaited, so callers waiting on this coroutine resume before
        // culling is forced and before loadingTerrainMode clears.
        CoroutineMng.Start(SetTerrainMode_NORMAL_MAX());
    }

    private IEnumerator CorSetTerrainMode_NORMAL_MAX()
    {
        {
            Coroutine cor = CoroutineMng.Start(SetTerrainMode_NORMAL_MIN());
            if (cor != null)
            {
                yield return cor;
            }
        }
        {
            Coroutine cor = CoroutineMng.Start(SetTerrainMode_NORMAL_MAX());
            if (cor != null)
            {
                yield return cor;
            }
        }
    }

    /// <summary>
    /// Order matters: the normal map is reloaded before the root node, so the node materials it
    /// touches get it, and the collider mesh is recached after the node is rebuilt. Clearing
    /// forceLoadMinLODLevel lets CalcLODLevel and UpdateLODLevel choose detail levels again.
    /// </summary>
    private IEnumerator SetTerrainMode_NORMAL_MIN()
    {
        this.loadingModeState = LoadingModeState.LOAD_START;
        {
            Coroutine cor = ReloadNormalMap();
            if (null != cor) { yield return cor; }
        }
        {
            Coroutine cor = CoroutineMng.Start(Cor_GenerateRootNode());
            if (null != cor) { yield return cor; }
        }
        ReCacheColliderMesh();

        loadingModeState = LoadingModeState.LOADED_Minimum;
        forceLoadMinLODLevel = false;
    }

    /// <summary>
    /// Pushes the current culling side to every child node regardless of the previous state, and
    /// then ends the switch by clearing loadingTerrainMode.
    /// </summary>
    private IEnumerator SetTerrainMode_NORMAL_MAX()
    {
        this.ForceViewCulling();
        loadingTerrainMode = false;
        this.loadingModeState = LoadingModeState.LOADED;

        yield break;
    }

    /// <summary>
    /// Setting forceLoadMinLODLevel first makes CalcLODLevel route every node to destruction and
    /// UpdateLODLevel settle on the minimum level. The collider mesh, normal map, outline map,
    /// placed objects and the top node are then released.
    /// </summary>
    private IEnumerator SetTerrainMode_SIMPLE()
    {
        forceLoadMinLODLevel = true;

        DestroyCacheColliderMesh();
        UnloadNormalMap();
        UnloadOutlineMap();
        if (this.objMng != null)
        {
            this.objMng.Clear();
        }
        topNode.MyDestroy();

        loadingTerrainMode = false;
        loadingModeState = LoadingModeState.NONE;

        yield break;
    }

    /// <summary>
    /// Only releases the current duplicated mesh through DestroyCacheColliderMesh, so afterwards
    /// RaycastFast finds no mesh on the collision object.
    /// </summary>
    private void ReCacheColliderMesh()
    {
        DestroyCacheColliderMesh();
    }

    /// <summary>
    /// Does nothing when no collision object exists yet. Otherwise the mesh's memory is released
    /// before the mesh is destroyed, and the filter is emptied so that a second call on it does not
    /// destroy the same mesh again.
    /// </summary>
    private void DestroyCacheColliderMesh()
    {
        MeshFilter meshFilter = duplicatedTopMesh;
        if (null == meshFilter)
        {
            return;
        }

        SendReleaseMessage(meshFilter.sharedMesh);
        UnityEngine.Object.Destroy(meshFilter.sharedMesh);

        meshFilter.sharedMesh = null;
    }

	/// <summary>
	/// The ContextMenu attribute also lets this be run from the component's inspector menu.
	/// </summary>
	[ContextMenu("Reload NormalMap")]
    private Coroutine ReloadNormalMap()
    {
        return CoroutineMng.Start(LoadNormalMapAndApply());
    }

    /// <summary>
    /// The null check makes repeated calls harmless. Memory is released before SystemUtil.Destroy,
    /// so the counter still sees the live texture.
    /// </summary>
    private void UnloadNormalMap()
    {
        if (null != normalMap)
        {
            SendReleaseMessage(normalMap);
            SystemUtil.Destroy(normalMap);
            normalMap = null;
        }
    }

    private void UnloadOutlineMap()
    {
        if (null != outlineMap)
        {
            SendReleaseMessage(outlineMap);
            SystemUtil.Destroy(outlineMap);
            outlineMap = null;
        }
    }

    /// <summary>
    /// Filled by GetAllChildNodes on its first non-empty search and never refreshed, so nodes
    /// created later are not included.
    /// </summary>
    private TerrainNode[] childNodes;
    //! 子供ノードを取得する。
    public TerrainNode[] GetAllChildNodes()
    {
        // An empty search is not cached, so the scene is searched again on each call until at
        // least one TerrainNode exists. The true argument includes inactive children.
        if (null != childNodes) { return childNodes; }

        TerrainNode[] _childNodes = GetComponentsInChildren<TerrainNode>(true);
        if (0 < _childNodes.Length)
        {
            childNodes = _childNodes;
            return childNodes;
        }

        return null;
    }
    /// <summary>
    /// Tuning values read only by CreateTerrainObject when it bends LOD object vertices.
    /// </summary>
    public float generateLODObjectRadius = 951.3f;
    public float generateLODObjZOffset = 0.0f;
    public float generateLODObjXFactor = 1.25f;
    public float generateLODObjYFactor = 1.2475f;
    private List<GameObject> lodObjectList = new List<GameObject>();

    [ContextMenu("Generate LODObjects")]
    private void Test_GenerateLODObjects()
    {
        int count = lodObjectList.Count;
        for (int i = 0; i < count; i++)
        {
            if (null != lodObjectList[i])
            {
                GameObject.Destroy(lodObjectList[i]);
            }
        }
        lodObjectList.Clear();
        CoroutineMng.Start(Cor_GenerateLODObjects());
    }

    /// <summary>
    /// filenameFormat takes the terrain name as {0}. The delegates run in array order on the
    /// instantiated object.
    /// </summary>
    private class LODObjectData
    {
        public delegate void InitDelegate(GameObject obj);
        public string filenameFormat;
        public InitDelegate[] initDelArr;
        public LODObjectData(string filenameFormat, InitDelegate[] initDelArr)
        {
            this.filenameFormat = filenameFormat;
            this.initDelArr = initDelArr;
        }
    }

    /// <summary>
    /// For each entry the path is objectDir + "/" + format applied to terrainName; for example,
    /// objectDir "Obj" and name "abc" give "Obj/abc_River". A missing prefab is skipped, and one
    /// frame passes between objects.
    /// </summary>
    public IEnumerator Cor_GenerateLODObjects()
    {
        LODObjectData[] objectArr = new LODObjectData[] {
            new LODObjectData(
                "{0}_River",
                new LODObjectData.InitDelegate[]{
                    DelObject_Common
                }),
            new LODObjectData(
                "{0}_Road",
                new LODObjectData.InitDelegate[]{
                    DelObject_Common,
                    DelObject_Road
                }),
        };

        int objectMaxCount = objectArr.Length;
        for (int i = 0; i < objectMaxCount; i++)
        {
            string format = objectArr[i].filenameFormat;
            string path = this.baseInfo.terrainParam.objectDir + "/" + string.Format(format, baseInfo.terrainParam.terrainName);
            ReturnValue<GameObject> returnGO = new ReturnValue<GameObject>();
            yield return CoroutineMng.Start(CreateTerrainObject(returnGO, path));
            if (null != returnGO.output)
            {
                lodObjectList.Add(returnGO.output);
                if (null != objectArr[i].initDelArr)
                {
                    int delMaxCount = objectArr[i].initDelArr.Length;
                    for(int delIdx=0; delIdx<delMaxCount; delIdx++)
                    {
                        objectArr[i].initDelArr[delIdx](returnGO.output);
                    }
                }
            }
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Reading re.material gives each renderer its own material instance before it is registered
    /// with the main camera's ReflectionWater. The global water reflection setting is reapplied
    /// after all renderers are handled.
    /// </summary>
    private void DelObject_Common(GameObject go)
    {
        Renderer[] renderers = go.GetComponentsInChildren<Renderer>(true);
        int rendererCount = renderers.Length;
        ReflectionWater reflectionWater = SingletonMonoBehaviour<StaticComponentMng>.instance.mainCamera.GetComponent<ReflectionWater>();
        for (int i = 0; i < rendererCount; i++)
        {
            Renderer re = renderers[i];
            reflectionWater.AddMaterial(re.material);
            re.castShadows = false;
        }
        GraphicsUtil.SetWaterReflection(GraphicsUtil.enableWaterReflection);
    }

    /// <summary>
    /// Only materials using the two road shaders are changed, and through sharedMaterials, so every
    /// renderer sharing them changes too. The alpha range scales with the planet radius rate; for
    /// example, a rate of 2 sets 20 and 25.
    /// </summary>
    private void DelObject_Road(GameObject go)
    {
        int id_alphaMin = Shader.PropertyToID("_AlphaMin");
        int id_alphaMax = Shader.PropertyToID("_AlphaMax");
        Renderer[] renderers = go.GetComponentsInChildren<Renderer>(true);
        int rendererCount = renderers.Length;
        for (int i = 0; i < rendererCount; i++)
        {
            Renderer re = renderers[i];
            if (null == re.sharedMaterials)
            {
                continue;
            }
            int mat_num = re.sharedMaterials.Length;
            for (int j = 0; j < mat_num; j++)
            {
                Material mat = re.sharedMaterials[j];
                if (null == mat)
                {
                    continue;
                }
                if (mat.shader.name.Equals("Custom/Terrain/RoadShader") || mat.shader.name.Equals("Custom/Terrain/RoadShaderFirst"))
                {
                    mat.SetFloat(id_alphaMin, 10.0f * SingletonMonoBehaviour<Scene>.instance.m_planetEntity.radius_rate);
                    mat.SetFloat(id_alphaMax, 12.5f * SingletonMonoBehaviour<Scene>.instance.m_planetEntity.radius_rate);
                }
            }
        }
    }

    /// <summary>
    /// returnValue.output is assigned only at the end, so a missing prefab leaves it as the caller
    /// set it. Each mesh filter's local rotation is reset before its vertices are rewritten in the
    /// filter's own space.
    /// </summary>
    private IEnumerator CreateTerrainObject(ReturnValue<GameObject> returnValue, string filepath)
    {
        GameObject go = null;

        GameObject prefab = Resources.Load<GameObject>(filepath);	// 構成したLODオブジェクトをロード
        if (null == prefab)
        {
            yield break;
        }

        go = (GameObject)GameObject.Instantiate(prefab);

        go.name = "_" + go.name;
        go.transform.localScale = Vector3.one;

        // The ground height is added to the prefab's own local z, and the object is parented only
        // at the end.
        go.transform.localPosition += new Vector3(0, 0, GetLayerParam().groundHeight);
        go.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
        MeshFilter[] meshFilters = go.GetComponentsInChildren<MeshFilter>();
        foreach (var mf in meshFilters)
        {
            if (null == mf)
            {
                continue;
            }

            mf.transform.localRotation = Quaternion.identity;

            // MeshFilter.mesh returns a per-filter instance, so the prefab's mesh asset is not
            // modified.
            Mesh mesh = mf.mesh;
            if (null == mesh)
            {
                continue;
            }

            {
                int length = mesh.vertexCount;
                Vector3[] vertices = mesh.vertices;
                for (int i = 0; i < length; i++)
                {
                    Vector3 v = vertices[i];
                    // x and y are both scaled so that trueSizeX maps to 180; for example,
                    // trueSizeX 360 and v.x 90 give 45. The bend call negates x and divides x and
                    // y by their factors.
                    v.x = v.x / baseInfo.trueSizeX * 180.0f;

                    v.y = v.y / baseInfo.trueSizeX * 180.0f; // note: Xと比規している。
                    v.z = v.z + this.generateLODObjZOffset;

                    vertices[i] = AppTerrainUtil.GetBendMollweideVtxPos(-v.x / generateLODObjXFactor, v.y / generateLODObjYFactor, v.z, generateLODObjectRadius);
                }
                mesh.vertices = vertices;
            }
            mesh.RecalculateBounds();
            mesh.RecalculateNormals();

            mf.mesh = mesh;
        }

        // 親子関係を構築
        EarthUtil.SetGameObjectParent(go.transform, this.nodeParent);

        returnValue.output = go;
    }

    //ターゲットとの距離を更新したぞ
    //対象となるTerrainNodeのRequestGenerateを作るぞ
    public int nowLodLevel;
    private int beforeLodLevel;
    /// <summary>
    /// Both distances are float.MaxValue until the first CheckViewVolume.
    /// </summary>
    public float distance2Camera = float.MaxValue;
    public float distance2Camera_Surface = float.MaxValue;
    /// <summary>
    /// Chooses which finer nodes near the look point should exist. The first part rebuilds the
    /// within and without lists only when the radius level or look grid changes; the second part
    /// requests generation for visible nodes in the within list; the third part destroys or stops
    /// nodes in the without list.
    /// </summary>
    private void CalcLODLevel() {
        //ロード前なら処理をしないよ
        if (this.loadStateOtherNode == LoadState.Loading) {
            return;
        }

        int generateRadiusLv = 0;
        float camdis = this.earthui.nowCameraDolly01;
        if (this.earthui.IsTarget() && this.earthui.trackingState.isUpdateDolly)
        {
            camdis = earthui.CameraDollyTo01(this.earthui.GetTargetDis());
        }
        // Smaller camdis gives a larger generateRadiusLv. For example, 0.1 falls in the third band
        // and gives level 2, and anything at or above 0.247 gives 0.
        if (camdis < 0.045f) {
            generateRadiusLv = 4;
        } else if (camdis < 0.082f) {
            generateRadiusLv = 3;
        } else if (camdis < 0.227f) {
            generateRadiusLv = 2;
        } else if (camdis < 0.247f) {
            generateRadiusLv = 1;
        }

        // The look point's UV is scaled to cells of the finest displayed level. For example,
        // dispMaxLodLevel 5 and minLodLevel 2 multiply by 8, so UV (0.3, 0.6) gives grid (2, 4).
        Vector2 look_grid = WorldPosToNodeUV(AppTerrainUtil.camPos);
        int look_grid_x = (int)(look_grid.x * Mathf.Pow(2, baseInfo.dispMaxLodLevel - baseInfo.minLodLevel));
        int look_grid_y = (int)(look_grid.y * Mathf.Pow(2, baseInfo.dispMaxLodLevel - baseInfo.minLodLevel));

        // The last radius level and look grid are stored so that compare can favour the node under
        // the look cell and the next call can detect a change.
        if (CheckUpdate(generateRadiusLv, look_grid_x, look_grid_y)) {
            lastLimitLv = generateRadiusLv;
            lastLookGrid_x = look_grid_x;
            lastLookGrid_y = look_grid_y;

            withinNodeList.Clear();
            withoutNodeList.Clear();      
            int level_min = baseInfo.minLodLevel + 1;
            int level_max = baseInfo.dispMaxLodLevel;
            for (int level = level_min; level <= level_max; level++) {
                // node_row is the number of cells across this level, so fPos is the look point in
                // this level's cell units.
                int node_row = (int)Mathf.Pow(2, level - baseInfo.minLodLevel);
                Vector2 fPos = look_grid * node_row;
                TerrainLevelInfo.NodeInfo target;
                TerrainLevelInfo.NodeInfo[,] nodeTable = levelInfo[level].nodeArr;
                int index_x;
                int maxIndex_x = nodeTable.GetLength(0);
                int index_y;
                int maxIndex_y = nodeTable.GetLength(1);
                for (index_x = 0; index_x < maxIndex_x; index_x++) {
                    for (index_y = 0; index_y < maxIndex_y; index_y++) {
                        target = nodeTable[index_x, index_y];
                        if (target == null || target.node == null) {
                            continue;
                        }
                        TerrainNode node = target.node;
                        if (node.isIgnore) {
                            continue;
                        }

                        // A node is kept only if detail is on, the level is no higher than
                        // generateRadiusLv, and its centre lies within 1.5 cells of fPos, a 3 by 3
                        // block. For example, fPos.x 1.2 keeps centres 1.5 and 2.5 but not 3.5.
                        if (!this.isDetail || forceLoadMinLODLevel) {
                            withoutNodeList.Add(node);
                        } else if (level > generateRadiusLv) {
                            withoutNodeList.Add(node);
                        } else {
                            float center_grid_x = node.info.posX + 0.5f;
                            float center_grid_y = node.info.posY + 0.5f;
                            if (fPos.x - 1.5f < center_grid_x && center_grid_x < fPos.x + 1.5f
                                && fPos.y - 1.5f < center_grid_y && center_grid_y < fPos.y + 1.5f) {
                                withinNodeList.Add(node);
                            } else {
                                withoutNodeList.Add(node);
                            }
                        }
                    }
                }
            }
        }

        // slopFov combines the vertical fov with fov times aspect as a diagonal; for example, 60
        // and aspect 1.5 give about 108 degrees.
        Vector3 camRay = (AppTerrainUtil.camTarget - AppTerrainUtil.camPos).normalized;
        float fovYAtLeast = SingletonMonoBehaviour<StaticComponentMng>.instance.mainCamera.fieldOfView;
        float fovXAtLeast = fovYAtLeast * SingletonMonoBehaviour<StaticComponentMng>.instance.mainCamera.aspect;
        float slopFov = Mathf.Sqrt( fovXAtLeast*fovXAtLeast + fovYAtLeast*fovYAtLeast );
        int maxWithinNodeCount = withinNodeList.Count;
        for (int i = 0; i < maxWithinNodeCount; i++) {
            TerrainNode node = withinNodeList[i];
            Vector3 offset = node.GetCullSphereCenter() - AppTerrainUtil.camPos;
            Vector3 nodeRay = offset.normalized;
            float angle = Vector3.Angle(camRay, nodeRay);
            float nodeRadius = node.GetCullSphereRadius();
            // This is the node's angular half size in degrees. For example, radius 10 at distance
            // 100 gives 360 * 10 / 628.3 / 2, about 2.86.
            float nodeAngle = 360.0f * (nodeRadius / (offset.magnitude * 2.0f * Mathf.PI)) / 2.0f;
            if (!this.isDetail || forceLoadMinLODLevel) {
                if (!node.isAliveChild) {
                    node.RequestDestroy();
                }
            } else if (!node.isTopNode) {
                // A node is generated when the camera is inside its cull sphere or its nearest
                // edge lies within slopFov of the view ray. The top node is never requested here.
                if (offset.sqrMagnitude < nodeRadius * nodeRadius || (angle - nodeAngle) < slopFov) {
                    node.RequestGenerate();
                } else {
                    if (!node.isAliveChild) {
                        node.RequestDestroy();
                    }
                }
            }
        }

        int withoutNodeCount = withoutNodeList.Count;
        // The loop runs backwards so RemoveAt does not skip entries. Nodes already in state none
        // leave the list until the next rebuild.
        for (int i = withoutNodeCount - 1; i >= 0; i--) {
            TerrainNode node = withoutNodeList[i];
            if (node.nodeState == TerrainNode.State.none) {
                withoutNodeList.RemoveAt(i);
                continue;
            }

            if (!node.isAliveChild) {
                // DestroyはInvokeにしておかないと負荷が高くなる可能性あり
                node.RequestDestroy();
            } else {
                // この処理、原因不明で時々負荷が高くなる 
                int maxChildren = node.nodeChildren.Count;
                for (int ch = 0; ch < maxChildren; ch++) {
                    var child = node.nodeChildren[ch];
                    if (child.isAlive) {
                        child.CancelGenerate();
                    }
                }
            }
        }
    }

    //! カリングで使うモード
    public class Status {
        public enum State {
            INITIALIZE = 0,
            RUN = 1,
            DELETE = 2,
            HIDE = 3, //! 非表示
        }

        //! ステータス設定
        public void SetState(State _state) {
            this.state = _state;
        }

        //! 初期化中
        public bool isInitialize() {
            return this.state == State.INITIALIZE;
        }

        //! 動作中
        public bool isRun() {
            return this.state == State.RUN;
        }

        //! 非表示
        public bool isHide() {
            return this.state == State.HIDE;
        }

        private State state;
    }   

    public Status status = new Status();
    public bool isDetail = true;
    /// <summary>
    /// Keyed by path + "-" + filename. A null filename makes the key end in "-".
    /// </summary>
    private Dictionary<string, ReqHolder> dictTexReq = new Dictionary<string, ReqHolder>();

    /// <summary>
    /// Calling SetTerrainMode every frame lets a request made during another switch take effect
    /// once loadingTerrainMode clears. The topNode check uses Unity's object truth test, so a
    /// destroyed top node stops object updates.
    /// </summary>
    public void MyUpdate()
    {
        SetTerrainMode(latestRequestMode);
        if (isAssetCompletely)
        {
            CalcLODLevel();
        }

        if (topNode && this.objMng != null)
        {
            this.objMng.MyUpdate();
            this.objMng.Draw();
        }
    }

    public int GetLODLevel() {
        return nowLodLevel;
    }

    /// <summary>
    /// The overrides apply in order and the last one wins: detail off or forced minimum gives 0,
    /// which the clamp raises to minLodLevel; forced maximum or edit mode gives dispMaxLodLevel.
    /// For example, with min 2 and dispMax 6, a result of 9 becomes 6 and 0 becomes 2.
    /// </summary>
    public int UpdateLODLevel() {
        beforeLodLevel = nowLodLevel;
        if (!isDetail || forceLoadMinLODLevel) {
            nowLodLevel = 0;
        } else {
            nowLodLevel = earthui.GetLodLevel(this.GetCullingCenter(), baseInfo.trueSizeX * Mathf.Pow(2, baseInfo.heightmapParam.offsetLodLevel), beforeLodLevel);
        }

        if (forceLoadMaxLODLevel) {
            nowLodLevel = baseInfo.dispMaxLodLevel;
        } else {
            nowLodLevel = Mathf.Clamp(nowLodLevel, baseInfo.minLodLevel, baseInfo.dispMaxLodLevel);
        }

        if (SingletonMonoBehaviour<system>.instance.EDIT) {
            nowLodLevel = baseInfo.dispMaxLodLevel;
        }

        return nowLodLevel;
    }

    /// <summary>
    /// The view-volume test uses the culling centre and GetRadius, while the sight test uses the
    /// top node's position. Both camera distances are stored whatever the test result.
    /// </summary>
    public void CheckViewVolume() {
        Vector3 c = GetCullingCenter();
        Vector3 cameraPos = AppTerrainUtil.camPos;
        Vector3 cameraLookSurfacePos = AppTerrainUtil.camLookSurfacePos;
        float r = this.GetRadius();
        float v = (cameraPos - c).magnitude;
        float v2 = (cameraLookSurfacePos - c).magnitude;
        isInViewVolume = AppTerrainUtil.IsInViewVolume(c, r);
        if (isInViewVolume) {
            isInViewVolume = AppTerrainUtil.IsInSight(this.GetCenter());
        }

        distance2Camera = v;
        distance2Camera_Surface = v2;
    }

    private int beforeTerrainLevel = -1;
    /// <summary>
    /// True only when the current level is the minimum and beforeTerrainLevel differs from it.
    /// </summary>
    public bool IsWaitLevelZero() {
        return nowLodLevel == baseInfo.minLodLevel
            && (beforeTerrainLevel != baseInfo.minLodLevel);
    }

    public NTerrain.Param.TerrainLayerParam.Param GetLayerParam() {
        return this.updater.layer.nowLayerParam;
    }


    /// <summary>
    /// Both are set in Initialize. _camJointTrans stays null when no CamJoint object exists.
    /// </summary>
    public Transform _mainCamTrans { get; private set; }
    public Transform _camJointTrans { get; private set; }

    private ColliderCache colliderCache = new ColliderCache();


    /// <summary>
    /// Half the mesh width scaled by the planet radius rate; for example, meshSizeX 200 and rate
    /// 1.5 give 150.
    /// </summary>
    public float GetRadius() {
        return baseInfo.meshSizeX * 0.5f * SingletonMonoBehaviour<Scene>.instance.GetPlanetRadiusRate();
    }
    public Vector3 GetCenter() {
        return topNode.transform.position;
    }
    public Vector3 GetCullingCenter() {
        return transCullTrans.position;
    }
    public Vector3 GetFront() {
        return topNode.transform.forward;
    }
    public Vector3 GetRight() {
        return topNode.transform.right;
    }
    public Vector3 GetUp() {
        return topNode.transform.up;
    }

    /// <summary>
    /// Positions are divided by this level's node size and truncated; for example, a node width of
    /// 25 and x 60 give column 2. Values outside the table throw IndexOutOfRangeException from the
    /// array access.
    /// </summary>
    public TerrainNode GetNodeFromPosition(int lodLevel, Vector2 pos2d) {
        int x = (int)(pos2d.x / levelInfo[lodLevel].terrainTrueWidth);
        int y = (int)(pos2d.y / levelInfo[lodLevel].terrainTrueLength);
        TerrainLevelInfo.NodeInfo ret = levelInfo[lodLevel].nodeArr[x,y];
        if (null != ret) {
            return ret.node;
        }
        return null;
    }

    /// <summary>
    /// List.Add does not check for duplicates, and CancelGenerate's Remove drops only the first
    /// match.
    /// </summary>
    public void RequestGenerate(TerrainNode node) {
        genNodeList.Add(node);
    }

    public void CancelGenerate(TerrainNode node) {
        genNodeList.Remove(node);
    }

    /// <summary>
    /// Returns the smallest view angle among the node and, recursively, its children in state
    /// gen_ready; for example, a node at 30 with a ready child at 10 gets 10.
    /// </summary>
    float getPriority(TerrainNode node) {
        float min = node.genPriority_angle;
        foreach (TerrainNode child in node.nodeChildren) {
            if (child.nodeState == TerrainNode.State.gen_ready) {
                min = Mathf.Min(min, getPriority(child));
            }
        }
        return min;
    }

    /// <summary>
    /// Runs one generation step. It scores every queued node, lets ready children lift their
    /// parents' priority, sorts with compare, and then loads and removes only the first node. The
    /// output is false when a node was processed and true when the queue was empty, so callers can
    /// loop until true.
    /// </summary>
    public IEnumerator Cor_GenerateTerrain(ReturnValue<bool> returnValue) {
        loadStateOtherNode = LoadState.Loading;

        if (IsExistGenerateList()) {
            Vector3 camRay = (AppTerrainUtil.camTarget - AppTerrainUtil.camPos).normalized;
            foreach (TerrainNode node in genNodeList) {
                Vector3 offset = node.GetCullSphereCenter() - AppTerrainUtil.camPos;
                Vector3 nodeRay = offset.normalized;
                node.genPriority_distance = offset.magnitude - node.GetCullSphereRadius();
                node.genPriority_angle = Vector3.Angle(camRay, nodeRay);
            }

            // genPriority_angle is overwritten in place in list order, so a child updated earlier
            // in this loop passes its lowered value upward.
            foreach (TerrainNode node in genNodeList) {
                node.genPriority_angle = getPriority(node);
            }

            genNodeList.Sort(new Comparison<TerrainNode>(compare));

            {
                TerrainNode node = genNodeList[0];
                yield return CoroutineMng.Start(node.cor_Load(node.info));
                // A load that stopped early is destroyed instead of drawn, and the node leaves the
                // queue in both cases.
                if (!node.stopCoroutine) {
                    node.OnStartDraw();
                } else {
                    node.MyDestroy();
                }
                genNodeList.Remove(node);
            }
            returnValue.output = false;
        } else {
            returnValue.output = true;
        }
        loadStateOtherNode = LoadState.Finished;
    }

    /// <summary>
    /// Returns a waiter only while the top node is loading and the minimum stage is not yet loaded,
    /// otherwise null, so callers can skip the yield.
    /// </summary>
    public Coroutine GetCoroutine_LoadingTopNode()
    {
        if (IsLoadingTopNode())
        {
            return CoroutineMng.Start(Cor_LoadingTopNode());
        }
        return null;
    }

    private IEnumerator Cor_LoadingTopNode()
    {
        while (IsLoadingTopNode())
        {
            yield return null;
        }
    }

    private bool IsLoadingTopNode()
    {
        return loadStateTopNode == LoadState.Loading && !this.IsLoadedMinimum();
    }

    public bool IsExistGenerateList() {
        return genNodeList.Count > 0;
    }

    /// <summary>
    /// Sort order: nodes whose parent has no mesh yet go last, because a child drawn before its
    /// parent would leave a hole. Next comes the node under the last look grid cell, then nodes
    /// whose cull sphere contains the camera (negative distance), then the smaller view angle, then
    /// the deeper LOD level. When both nodes match the same rule, the next rule decides.
    /// </summary>
    private static int compare(TerrainNode a, TerrainNode b) {
        bool aWait = a.nodeParent != null && !a.nodeParent.isGeneratedMesh;
        bool bWait = b.nodeParent != null && !b.nodeParent.isGeneratedMesh;
        if (aWait != bWait) {
            return aWait ? 1 : -1;
        }
        // The look grid is held at the finest displayed level, so it is divided by 2 to the power
        // of the level difference. For example, dispMax 5, node level 3 and lastLookGrid_x 9 give
        // 9 / 4 = 2, which matches posX 2.
        int aNode_row = (int)Mathf.Pow(2, a.baseInfo.dispMaxLodLevel - a.info.lodLevel);
        bool aLook = a.info.posX == a.rootNode.lastLookGrid_x / aNode_row && a.info.posY == a.rootNode.lastLookGrid_y / aNode_row;
        int bNode_row = (int)Mathf.Pow(2, b.baseInfo.dispMaxLodLevel - b.info.lodLevel);
        bool bLook = b.info.posX == b.rootNode.lastLookGrid_x / bNode_row && b.info.posY == b.rootNode.lastLookGrid_y / bNode_row;
        if (aLook != bLook) {
            return aLook ? -1 : 1;
        }

        bool aInside = a.genPriority_distance < 0f;
        bool bInside = b.genPriority_distance < 0f;
        if (aInside != bInside) {
            return aInside ? -1 : 1;
        }
        if (a.genPriority_angle < b.genPriority_angle) {
            return -1;
        }
        if (a.genPriority_angle > b.genPriority_angle) {
            return 1;
        }

        if (a.levelInfo.level > b.levelInfo.level) {
            return -1;
        }
        if (a.levelInfo.level < b.levelInfo.level) {
            return 1;
        }
        return 0;
    }

    /// <summary>
    /// Setting initialized releases the three material generators, which spin until it is true, and
    /// LOADED makes IsLoadedMinimum true.
    /// </summary>
    public IEnumerator LoadData() {
        yield return CoroutineMng.Start(LoadNormalMapAndApply());
        loadingModeState = LoadingModeState.LOADED;
        initialized = true;
    }

    /// <summary>
    /// The normal map is loaded only when it is enabled and not already held. It is then applied to
    /// every child node's shared material, scaled and offset by the node's rect within the root;
    /// for example, rect (0.25, 0.5, 0.25, 0.25) gives scale (0.25, 0.25) and offset (0.25, 0.5).
    /// </summary>
    private IEnumerator LoadNormalMapAndApply() {
        if (this.baseInfo.terrainParam.useNormalMap
            && this.normalMap == null)
        {
            string filePath = baseInfo.terrainParam.normalmapPath;
            ReturnValue<Texture2D> textureValue = new ReturnValue<Texture2D>();
            yield return CoroutineMng.Start(LoadNormalMap(textureValue, filePath, 20));
            normalMap = textureValue.output;
        }

        TerrainNode[] nodes = this.GetAllChildNodes();
        if (nodes != null)
        {
            int maxCount = nodes.Length;
            for (int i = 0; i < maxCount; i++)
            {
                TerrainNode node = nodes[i];
                if (node == null)
                {
                    continue;
                }
                Renderer r = node.drawObject.renderer;
                if (r == null)
                {
                    continue;
                }

                if (r.sharedMaterial != null)
                {
                    r.sharedMaterial.SetTexture(this.SPLAT_NORMALMAP_TEXTURE_NAME, this.normalMap);
                    Rect rect = node.info.occupiesRootRect;
                    r.sharedMaterial.SetTextureScale(this.SPLAT_NORMALMAP_TEXTURE_NAME, new Vector2(rect.width, rect.height));
                    r.sharedMaterial.SetTextureOffset(this.SPLAT_NORMALMAP_TEXTURE_NAME, new Vector2(rect.x, rect.y));
                }
            }
        }
    }

    /// <summary>
    /// Requires the setting, a loaded map, and a level no deeper than the bump-map level limit.
    /// </summary>
    private bool IsUseNormalMap(int lodLevel)
    {
        return this.baseInfo.terrainParam.useNormalMap && this.normalMap != null && lodLevel <= ConstParam.TERRAIN_BUMPMAP_APPLY_LOD_LEVEL;
    }

    // ここから --------------------------------------------------------------------------
    private bool initialized = false;
    /// <summary>
    /// GenerateBakeMaterials uses this shader when it is assigned and falls back to a shader found
    /// by name.
    /// </summary>
    [SerializeField] private Shader BakeShader;
    private string SPLAT_MATERIAL_TEXTURE_NAME = "_Tex";
    private string SPLAT_NORMALMAP_TEXTURE_NAME = "_BumpMap";
    private string SPLAT_OUTLINEMAP_TEXTURE_NAME = "_OutlineMap";
    private string SPLAT_BAKEMAT_TEXTURE_NAME = "_MainTex";

    /// <summary>
    /// Waits for initialized, then builds one material per group of four splat maps, with the first
    /// using the First shader variant. When splatMaps is null the output is left unassigned, and
    /// when no heightmap info exists it is an empty array.
    /// </summary>
    public IEnumerator GenerateBumpedSplatMaterials(ReturnValue<Material[]> returnValue, TerrainInfo info, TerrainLevelInfo levelInfo) {
        while (!initialized) {
            yield return new WaitForEndOfFrame();
        }
        const int MATERIAL_TEX_NUM = 4;

        if (this.splatMaps != null) {
            int maxCount = this.splatMaps.Length;
            // Integer division rounds the group count up: 6 maps give 5 / 4 + 1 = 2 materials, the
            // second with _Tex1 and _Tex2 only. With 0 maps, -1 / 4 truncates to 0, giving one
            // material with no splat textures.
            int materialCount = (maxCount - 1) / MATERIAL_TEX_NUM + 1;
            List<Material> matList = new List<Material>();
            NTerrain.Param.TerrainParam p = this.baseInfo.terrainParam;
            Rect r = info.occupiesRootRect;
            bool isFirst = true;

            NTerrain.Param.HeightmapParam.HeightMapInfo data = this.baseInfo.heightmapParam.infoMgr.Get(info.posX, info.posY, levelInfo.level);
            if (data != null) {
                for (int matIdx = 0; matIdx < materialCount; matIdx++) {
                    int matOffset = matIdx * MATERIAL_TEX_NUM;
                    Material genMat = null;
                    var first = isFirst;
                    if (isFirst) {
                        isFirst = false;
                    }
                    if (first) {
                        genMat = new Material(Shader.Find("Custom/Terrain/BumpAlphamapShader First"));
                    } else {
                        genMat = new Material(Shader.Find("Custom/Terrain/BumpAlphamapShader"));
                    }

                    if (levelInfo.level == this.baseInfo.minLodLevel) {
                        genMat.SetFloat("_Alpha", 1.0f);
                    }

                    for (int i = 0; i < MATERIAL_TEX_NUM && ((matOffset + i) < maxCount); i++) {
                        int splatmapIdx = matOffset + i;
                        string texName = this.SPLAT_MATERIAL_TEXTURE_NAME + (i+1);
                        NTerrain.Param.TerrainParam.MapTextureInfo splmapInfo = p.splatmapInfos[splatmapIdx];
                        // Converts the node's rect within the root into alphamap pixels; for
                        // example, resolution 512 and x 0.25 give 128.
                        Rect matr = new Rect(
                            r.x * p.alphamapResolution,
                            r.y * p.alphamapResolution,
                            r.width * p.alphamapResolution,
                            r.height * p.alphamapResolution
                            );

                        genMat.SetTexture(texName, this.splatMaps[splatmapIdx]);
                        genMat.SetTextureScale(texName, splmapInfo.textureScale);
                        genMat.SetTextureOffset(texName, splmapInfo.textureOffset);
                        AppTerrainUtil.SplitMaterialCorrect(ref genMat, texName, matr, p.alphamapResolution, p.alphamapResolution);
                    }

                    genMat.SetTexture(this.SPLAT_NORMALMAP_TEXTURE_NAME, this.normalMap);
                    genMat.SetTextureScale(this.SPLAT_NORMALMAP_TEXTURE_NAME, new Vector2(r.width, r.height));
                    genMat.SetTextureOffset(this.SPLAT_NORMALMAP_TEXTURE_NAME, new Vector2(r.x, r.y));

                    matList.Add(genMat);
                }
            }

            returnValue.output = matList.ToArray();
        }
    }

    /// <summary>
    /// Waits for initialized, then builds a single bake material. On a cache miss it loads the bake
    /// map and stores its request in dataCache; on a hit it reuses the cached texture, which also
    /// raises that entry's reference count.
    /// </summary>
    public IEnumerator GenerateBakeMaterials(ReturnValue<Material[]> returnValue, TerrainInfo info, TerrainLevelInfo levelInfo) {
        while (!initialized) {
            yield return new WaitForEndOfFrame();
        }

        bool useNormalMap = this.IsUseNormalMap(levelInfo.level);

        Rect r = info.occupiesRootRect;

        List<Material> matList = new List<Material>();

        NTerrain.Param.HeightmapParam.HeightMapInfo data = this.baseInfo.heightmapParam.infoMgr.Get(info.posX, info.posY, levelInfo.level);
        if (data != null) {
            Material genMat = null;
            Texture2D texture = null;
            if (!this.dataCache.IsExistBakeMap(info)) {
                ReturnValue<Texture2D> textureValue = new ReturnValue<Texture2D>();
                ReturnValue<ExternalRequest> reqValue = new ReturnValue<ExternalRequest>();
                yield return CoroutineMng.Start(LoadBakemap(textureValue, reqValue, info.posX, info.posY, levelInfo.level, 0, this.CalcLoadPriority(info)));
                texture = textureValue.output;
                // CacheBakeMap stores the request only when the memory cache is usable, so
                // otherwise every call loads again.
                this.dataCache.CacheBakeMap(info, reqValue.output);
            } else {
                texture = this.dataCache.GetBakeMap(info);
            }
            if (this.BakeShader != null) {
                genMat = new Material(this.BakeShader);
            } else {
                genMat = new Material(Shader.Find("Custom/Terrain/BumpBakemapShader"));            
            }

            // Three shader setups: bumped, which clears both keywords; diffuse with the normal map
            // disabled; or the simple shader, which only enables its own keyword.
            var bump = GraphicsUtil.CheckBump(levelInfo.level, this.baseInfo.minLodLevel);
            if (bump) {
                genMat.DisableKeyword("_SIMPLE_TERRAIN_SHADER_");
                genMat.DisableKeyword("_DISABLE_TERRAIN_NORMALMAP_");
            } else if (GraphicsUtil.bTerrainDiffuse) {
                genMat.EnableKeyword("_DISABLE_TERRAIN_NORMALMAP_");
                genMat.DisableKeyword("_SIMPLE_TERRAIN_SHADER_");
            } else {
                genMat.EnableKeyword("_SIMPLE_TERRAIN_SHADER_");
            }

            if (levelInfo.level == this.baseInfo.minLodLevel) {
                genMat.SetFloat("_Alpha", 1.0f);
            }
            var color = new Color(1, 1, 1, 1);
            genMat.SetColor("_BaseColor", color);

            if (texture != null) {
                genMat.SetTexture(this.SPLAT_BAKEMAT_TEXTURE_NAME, texture);
                // When a margin is set, the texture is scaled down by twice the margin fraction
                // and shifted by one margin, so that margin is trimmed from each edge.
                if (this.baseInfo.terrainParam.textureMarginX != 0 || this.baseInfo.terrainParam.textureMarginY != 0) {
                    float mx = (this.baseInfo.terrainParam.textureMarginX) / texture.width;
                    float my = (this.baseInfo.terrainParam.textureMarginY) / texture.height;
                    genMat.SetTextureScale(this.SPLAT_BAKEMAT_TEXTURE_NAME, new Vector2(1 - mx * 2, 1 - my * 2));
                    genMat.SetTextureOffset(this.SPLAT_BAKEMAT_TEXTURE_NAME, new Vector2(mx, my));
                }
            }

            // When useNormalMap is true, scale and offset follow the node's rect even if no normal
            // map texture is set.
            if (useNormalMap) {
                if (this.normalMap != null) {
                    genMat.SetTexture(this.SPLAT_NORMALMAP_TEXTURE_NAME, this.normalMap);
                }
                genMat.SetTextureScale(this.SPLAT_NORMALMAP_TEXTURE_NAME, new Vector2(r.width, r.height));
                genMat.SetTextureOffset(this.SPLAT_NORMALMAP_TEXTURE_NAME, new Vector2(r.x, r.y));
            }

            matList.Add(genMat);

            returnValue.output = matList.ToArray();
        }
    }

    /// <summary>
    /// Waits for initialized and always loads the bake map directly, without dataCache or a request
    /// output. The outline map is loaded once and kept in outlineMap. A missing bake map, outline
    /// map or shader ends the coroutine with the output unassigned.
    /// </summary>
    public IEnumerator GenerateOutlineMaterials(ReturnValue<Material[]> returnValue, TerrainInfo info, TerrainLevelInfo levelInfo) {
        while (!initialized) {
            yield return new WaitForEndOfFrame();
        }

        bool useNormalMap = this.IsUseNormalMap(levelInfo.level);

        Rect r = info.occupiesRootRect;

        NTerrain.Param.HeightmapParam.HeightMapInfo data = this.baseInfo.heightmapParam.infoMgr.Get(info.posX, info.posY, levelInfo.level);
        if (data != null) {
            Material genMat = null;
            Texture2D texture = null;
            {
                ReturnValue<Texture2D> textureValue = new ReturnValue<Texture2D>();
                yield return CoroutineMng.Start(LoadBakemap(textureValue, null, info.posX, info.posY, levelInfo.level, 0, CalcLoadPriority(info)));
                texture = textureValue.output;
            }
            if (texture == null) {
                yield break;
            }

            Texture2D texture02 = this.outlineMap;
            if (texture02 == null) {
                string filePath = baseInfo.terrainParam.outlinemapPath;
                ReturnValue<Texture2D> textureValue = new ReturnValue<Texture2D>();
                yield return CoroutineMng.Start(LoadOutlineMap(textureValue, filePath, 10));
                texture02 = textureValue.output;
                this.outlineMap = textureValue.output;
            }
            if (texture02 == null) {
                yield break;
            }

            string shaderName = "Custom/Terrain/OutlineBumpBakeMapShader";

            if (Shader.Find(shaderName) != null) {
                genMat = new Material(Shader.Find(shaderName));
            } else {
                yield break;
            }

            var isTarget = GraphicsUtil.CheckBump(levelInfo.level, this.baseInfo.minLodLevel);
            if (isTarget) {
                genMat.DisableKeyword("_SIMPLE_TERRAIN_SHADER_");
            } else {
                genMat.EnableKeyword("_SIMPLE_TERRAIN_SHADER_");
            }

            if (levelInfo.level == this.baseInfo.minLodLevel) {
                genMat.SetFloat("_Alpha", 1.0f);
            }

            genMat.SetColor("_BaseColor", new Color(1, 1, 1, 1));
            genMat.SetTexture(this.SPLAT_BAKEMAT_TEXTURE_NAME, texture);
            if (texture != null) {
                if (this.baseInfo.terrainParam.textureMarginX != 0 || this.baseInfo.terrainParam.textureMarginY != 0) {
                    float mx = (this.baseInfo.terrainParam.textureMarginX) / texture.width;
                    float my = (this.baseInfo.terrainParam.textureMarginY) / texture.height;
                    genMat.SetTextureScale(this.SPLAT_BAKEMAT_TEXTURE_NAME, new Vector2(1 - mx * 2, 1 - my * 2));
                    genMat.SetTextureOffset(this.SPLAT_BAKEMAT_TEXTURE_NAME, new Vector2(mx, my));
                }
            }

            genMat.SetTexture(this.SPLAT_OUTLINEMAP_TEXTURE_NAME, texture02);
            if (useNormalMap) {
                genMat.SetTexture(this.SPLAT_NORMALMAP_TEXTURE_NAME, this.normalMap);
                genMat.SetTextureScale(this.SPLAT_NORMALMAP_TEXTURE_NAME, new Vector2(r.width, r.height));
                genMat.SetTextureOffset(this.SPLAT_NORMALMAP_TEXTURE_NAME, new Vector2(r.x, r.y));
            }

            returnValue.output = new Material[] { genMat };
        }
    }

    /// <summary>
    /// Registers memory only for a texture that loaded, and leaves the output untouched on failure.
    /// LoadOutlineMap below works the same way for the outline texture.
    /// </summary>
    public IEnumerator LoadNormalMap(ReturnValue<Texture2D> returnValue, string path, int priority) {
        ReturnValue<Texture2D> textureValue = new ReturnValue<Texture2D>();
        yield return CoroutineMng.Start(LoadTextureFromAssetBundle(textureValue, null, path, priority, false));
        if (textureValue.output == null) { yield break; }

        returnValue.output = textureValue.output;
        SendLoadMessage(returnValue.output);
    }

    public IEnumerator LoadOutlineMap(ReturnValue<Texture2D> returnValue, string path, int priority) {
        ReturnValue<Texture2D> textureValue = new ReturnValue<Texture2D>();
        yield return CoroutineMng.Start(LoadTextureFromAssetBundle(textureValue, null, path, priority, false));
        if (textureValue.output == null) { yield break; }

        returnValue.output = textureValue.output;
        SendLoadMessage(returnValue.output);
    }

    /// <summary>
    /// Arguments are passed to the shared filename format in the order directory, terrain name,
    /// level, bake tag, material index, x, y and an empty string.
    /// </summary>
    string GetBakeTexPath(NTerrain.Param.TerrainParam p, int lodLevel, int posX, int posY, int matIdx) {
        string output = string.Format(ConstParam.TERRAIN_TEXTURE_FILENAME_FORMAT, p.bakemapDir
                                          , p.terrainName, lodLevel, ConstParam.TERRAIN_BAKETEXTURE_TAG, matIdx
                                          , posX, posY, string.Empty
                                          );
        return output;
    }

    /// <summary>
    /// The output is cleared first, so missing heightmap info yields null without any load. The
    /// request is handed back even when the load failed, and memory is counted only for a texture
    /// that loaded.
    /// </summary>
    public IEnumerator LoadBakemap(ReturnValue<Texture2D> returnValue, ReturnValue<ExternalRequest> returnReqValue, int posX, int posY, int lodLevel, int materialIdx, int priority) {
        NTerrain.Param.HeightmapParam.HeightMapInfo data = this.baseInfo.heightmapParam.infoMgr.Get(posX, posY, lodLevel);
        returnValue.output = null;

        if (data != null) {
            var p = this.baseInfo.terrainParam;
            var filepath = p.bakemapDir + "/" + AssetUtil.GetTerrainGridBunchName(lodLevel, posX, posY);
            var filename = GetBakeTexPath(p, lodLevel, posX, posY, materialIdx);
            ReturnValue<Texture2D> texValue = new ReturnValue<Texture2D>();
            ReturnValue<ExternalRequest> reqValue = new ReturnValue<ExternalRequest>();
            yield return CoroutineMng.Start(LoadTextureFromAssetBundle(texValue, reqValue, filepath, priority, false, filename));

            returnValue.output = texValue.output;
            if (returnReqValue != null) {
                returnReqValue.output = reqValue.output;
            }
            if (returnValue.output == null) { yield break; }
            SendLoadMessage(returnValue.output);
        }
    }

    /// <summary>
    /// Appends ".unity3d" to the path. Only the first request for a key is stored, and each call
    /// adds one to that key's count, which MyDestroy_ChildTerrainNode later decrements. The bundle
    /// is released once loading ends, and the asset is read only on success, otherwise the output
    /// is null.
    /// </summary>
    private IEnumerator LoadTextureFromAssetBundle(ReturnValue<Texture2D> returnValue, ReturnValue<ExternalRequest> returnValueRequest, string path, int priority, bool createMipmap, string filename = null) {

        var req = SingletonMonoBehaviour<ExternalMng>.instance.LoadAsset(path + ".unity3d", filename, typeof(Texture2D), priority, eLOAD_PATH.ASSET);

        string key = path + "-" + filename;
        if (!this.dictTexReq.ContainsKey(key)) {
            var holder = new ReqHolder();
            holder.req = req;
            this.dictTexReq.Add(key, holder);
        }
        this.dictTexReq[key].count++;

        while (req.IsLoading()) {
            yield return new WaitForEndOfFrame();
        }
        SingletonMonoBehaviour<ExternalMng>.instance.ReleaseAssetBundle(req);
        if (req.IsSuccess()) {
            returnValue.output = (Texture2D)req.asset;
        } else {
            returnValue.output = null;
        }
        if (returnValueRequest != null) {
            returnValueRequest.output = req;
        }
    }

    /// <summary>
    /// Returns 20 for every level.
    /// </summary>
    public int CalcLoadPriority(TerrainInfo info) {
        if (info.lodLevel == this.baseInfo.minLodLevel) {
            return 20;
        } else {
            return 20;
        }
    }
    // ここまで --------------------------------------------------------------------------


    public void MyDestroy() {
        status.SetState(Status.State.DELETE);

        UnloadNormalMap();
        UnloadOutlineMap();

        // 親オブジェクを破棄
        if (this.nodeParent != null && this.nodeParent.gameObject != null) {
            GameObject.Destroy(this.nodeParent.gameObject);
        }

        if (this.treeParent != null && this.treeParent.gameObject != null) {
            GameObject.Destroy(this.treeParent.gameObject);
        }

        SendReleaseMessage(this.objMng);

        if (this.gameObject != null) {
            GameObject.Destroy(this.gameObject);
        }
    }

    /// <summary>
    /// Releases a node's mesh memory and destroys the mesh. For each material it releases the main
    /// texture's memory, drops a reference to the node's cached bake map and destroys the material.
    /// </summary>
    public void MyDestroy_ChildTerrainNode(TerrainNode node) {
        SendReleaseMessage(node.trnMesh.meshData);
        // メッシュを破棄
        if (node.drawObject.meshFilter.sharedMesh != null) {
            GameObject.Destroy(node.drawObject.meshFilter.sharedMesh);
            node.drawObject.meshFilter.sharedMesh = null;
        }
        for (int i = 0; i < node.drawObject.renderer.sharedMaterials.Length; i++) {
            if (node.drawObject.renderer.sharedMaterials[i] != null) {
                Texture tex = node.drawObject.renderer.sharedMaterials[i].mainTexture;
                if (tex != null) {
                    SendReleaseMessage(tex);
                }
                this.dataCache.UnloadBakeMap(node.info);
                SystemUtil.Destroy(node.drawObject.renderer.sharedMaterials[i]);
                node.drawObject.renderer.sharedMaterials[i] = null;
            }
        }

        // Rebuilds the key used by LoadBakemap with material index 0, so it matches the holder
        // created when the bake map was loaded.
        var p = this.baseInfo.terrainParam;
        string filepath = p.bakemapDir + "/" + AssetUtil.GetTerrainGridBunchName(node.levelInfo.level, node.info.posX, node.info.posY);
        string filename = GetBakeTexPath(p, node.levelInfo.level, node.info.posX, node.info.posY, 0);
        string key = filepath + "-" + filename;
        ReqHolder holder;
        if (this.dictTexReq.TryGetValue(key, out holder)) {
            // The bundle request is unloaded only when the memory cache is unavailable, so with
            // the cache on, dataCache keeps it.
            if (!SystemUtil.CanUseCacheOnMemory()) {
                SingletonMonoBehaviour<ExternalMng>.instance.Unload(holder.req);
            }
            holder.count--;
            if (holder.count <= 0) {
                this.dictTexReq.Remove(key);
            }
        }

        // Only minimum-level nodes with outline maps enabled look up a holder stored under the
        // outline map path.
        if (node.levelInfo.level == this.baseInfo.minLodLevel
            && this.baseInfo.terrainParam.useOutlineMap) {
            filepath = baseInfo.terrainParam.outlinemapPath;
            if (this.dictTexReq.TryGetValue(filepath, out holder)) {
                SingletonMonoBehaviour<ExternalMng>.instance.Unload(holder.req);
                holder.count--;
                if (holder.count <= 0) {
                    this.dictTexReq.Remove(filepath);
                }
            }
        }
    }

    public void SetVisible(bool visible)
    {
        if (visible)
        {
            status.SetState(Status.State.RUN);
            gameObject.SetActive(true);
        }
        else
        {
            status.SetState(Status.State.HIDE);
            gameObject.SetActive(false);
        }
    }

    public bool IsVisible()
    {
        return status.isRun();
    }


    /// <summary>
    /// Wraps both angles into -180 to 180; for example, 190 becomes -170. Levels are searched from
    /// finest to coarsest, so the deepest node with a mesh that contains the point wins.
    /// </summary>
    public bool WithinTheBounds(Vector3 globalXYZPos, out NWithinTheBounds hit) {
        hit = null;

        // 星座XYZから緯度経度へ変換
        Vector3 lnwh = EarthUtil.GXYZ2LNWH(this.baseInfo.terrainParam.terrainName, globalXYZPos);
        if (lnwh.x > 180){ lnwh.x -= 360f; }
        else if (lnwh.x < -180){ lnwh.x += 360; }
        if (lnwh.y > 180){ lnwh.y -= 360f; }
        else if (lnwh.y < -180){ lnwh.y += 360; }

        for (int level = this.baseInfo.dispMaxLodLevel; level >= this.baseInfo.minLodLevel; level--) {
            for (int x = 0; x < levelInfo[level].NodeArrayXMax; x++) {
                for (int y = 0; y < levelInfo[level].NodeArrayYMax; y++) {
                    TerrainNode target = levelInfo[level].GetNode(x, y);

                    if (target != null && target.drawObject.meshFilter.sharedMesh != null) { //実際にメッシュが設置されている場合のみ、検索対象とする
                        if (target.WithinTheBounds(lnwh)) {
                            hit = new NWithinTheBounds();
                            hit.transform = target.transform; 
                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }

    public void CalcLNWH2Mollweide(ref Vector3 lnwhPos) {
        lnwhPos = AppTerrainUtil.GetMollweideVtxPos(lnwhPos.x, lnwhPos.y, 0.0f, TerrainNode.FourCorner.RADIUS);
    }

    /// <summary>
    /// Returns the first hit in level, x and y order, finest level first, which is not necessarily
    /// the nearest hit. Only nodes with a mesh are tested.
    /// </summary>
    public bool Raycast(Ray ray, out NRaycastHit raycastHit, float distance) {
        for (int level = this.baseInfo.dispMaxLodLevel; level >= this.baseInfo.minLodLevel; level--) {
            for (int x = 0; x < levelInfo[level].NodeArrayXMax; x++) {
                for (int y = 0; y < levelInfo[level].NodeArrayYMax; y++) {
                    TerrainNode target = levelInfo[level].GetNode(x, y);
                    if (target != null && target.drawObject.meshFilter.sharedMesh != null)
                    {
                        if (MathUtil.RaycastMesh(target.drawObject.trans, ray, out raycastHit, distance, target.trnMesh.meshData.vertices))
                        {
                            raycastHit.subTransform = this.transform;
                            raycastHit.terrainName = baseInfo.terrainParam.terrainName;
                            return true;
                        }
                    }
                }
            }
        }
        raycastHit = null;
        return false;
    }

    /// <summary>
    /// Tests only the hidden collision mesh with the cached vertex and triangle arrays, and returns
    /// false when that object or its mesh is missing.
    /// </summary>
    public bool RaycastFast(Ray ray, out NRaycastHit raycastHit, float distance) {
        MeshFilter meshFilter = this.duplicatedTopMesh;
        Vector3[] vertices = this.duplicatedTopMeshVertices;
        int[] triangles = this.duplicatedTopMeshTriangles;

        if (meshFilter != null && meshFilter.sharedMesh != null)
        {
            // ダミーメッシュをローカル空間でレイキャストして、衝突検知。元の (地形+拡大率) へ座標変換して出力へ
            if (MathUtil.RaycastMesh(meshFilter.transform, ray, out raycastHit, distance, vertices, triangles))
            {
                raycastHit.subTransform = this.transform;
                raycastHit.terrainName = baseInfo.terrainParam.terrainName;
                return true;
            }
        }
        raycastHit = null;
        return false;
    }
	
    //! 衝突タイプに応じて、X-Portの 目標ベクトル("表面⇔衝突ポイント")、衝突ステータスを出力
	public bool GetKabezuriVector(out Vector3 output, Vector3 otherVec, float maxAngle)
	{
		return this.GetKabezuriVector(out output, topNode.transform.position, otherVec, maxAngle);
	}

	/// <summary>
	/// Both vectors are normalized, and an angle is derived from their squared cross product
	/// through Mathf.Sin and RAD2DEG. Within maxAngle, otherVec is returned with false; beyond it,
	/// the result is a slerp toward otherVec by maxAngle / angle, for example 0.25 for 10 of 40
	/// degrees.
	/// </summary>
	private bool GetKabezuriVector(out Vector3 output, Vector3 baseVec, Vector3 otherVec, float maxAngle) {
        baseVec.Normalize();
        otherVec.Normalize();
        const float RAD2DEG = 57.29578049f;
        float angle = Mathf.Sin(Vector3.Cross(baseVec, otherVec).sqrMagnitude / (baseVec.sqrMagnitude * otherVec.sqrMagnitude)) * RAD2DEG;
        if (angle <= maxAngle) {// maxAngle [degree単位]
            output = otherVec; return false;
        }
        // maxAngle内の角度+正規化のベクトルを出力する。
        output = Vector3.Slerp(baseVec, otherVec, maxAngle / angle);
        return true;
    }

    [ContextMenu("OutputCullNodeOfs")]
    private void Debug_OutputCullNodeOfs() {
        Vector3 ev_cullNL;
        ev_cullNL.x = transNL.localRotation.eulerAngles.x;
        ev_cullNL.y = transWL.localRotation.eulerAngles.y;
        ev_cullNL.z = transNL.localRotation.eulerAngles.z;
        Vector3 ev_cullWL;
        ev_cullWL.x = transCullNL.localRotation.eulerAngles.x;
        ev_cullWL.y = transCullWL.localRotation.eulerAngles.y;
        ev_cullWL.z = transCullNL.localRotation.eulerAngles.z;
    }

    /// <summary>
    /// Builds a shadowless plane under transNL, pushed back along z by 100.5 times the planet
    /// radius rate. Its texture comes from Resources using the object name plus "_minimum", and is
    /// null if no such resource exists.
    /// </summary>
    public void CreatePaperLand() {
        GameObject go = new GameObject();
        go.name = "HARIBOTE(" + this.name + ")";
        MeshRenderer mr = go.AddComponent<MeshRenderer>();
        if (mr == null) {
            return;
        }
        mr.receiveShadows = false;
        mr.castShadows = false;
        Util.SetParent(transNL, go.transform);
        float ofsz = 100.5f * SingletonMonoBehaviour<Scene>.instance.GetPlanetRadiusRate();
        go.transform.localPosition = new Vector3(0, 0, -ofsz);
        MeshFilter mf = go.AddComponent<MeshFilter>();
        mf.mesh = AppTerrainUtil.CreatePlaneMeshForPaperLand(this.topNode);
        Material mat = new Material(Shader.Find("Custom/Terrain/PaperLandShader"));
        string path = "Terrain/Planets/gotanda/OneSkinTex/" + this.name + "_minimum";
        mat.mainTexture = Resources.Load(path) as Texture;
        mat.name = "PaperMat";
        mr.material = mat;
        this.paperLand = go;
    }

    public void DeletePaperLand() {
        if (this.paperLand != null) {
            SystemUtil.ReleaseGameObjectAsset(this.paperLand);
            GameObject.Destroy(this.paperLand);
        }
    }

    /// <summary>
    /// Multiplying by a Vector3 converts it to a Vector4 with w zero, so only the matrix's rotation
    /// and scale apply. The horizontal and vertical angles from the back axis are divided by the
    /// degrees covered by one minimum-level cell.
    /// </summary>
    public Vector2 WorldPosToNodeUV(Vector3 position) {
        var vout = Vector2.zero;
        var localPos = transNL.worldToLocalMatrix * position;
        var localRay = localPos.normalized;
        var v = Vector3.Angle(Vector3.back, new Vector3(localRay.x, 0f, localRay.z).normalized);
        var h = Vector3.Angle(Vector3.back, new Vector3(0f, localRay.y, localRay.z).normalized);
        var terrainWHRatio = Mathf.Pow(2f, baseInfo.minLodLevel);
        var vRatio = 180f * (baseInfo.trueSizeX / terrainWHRatio / (AppConstParam.EARTH_LATEST_RADIUS_CACHE * 2f * Mathf.PI));
        var hRatio = 180f * (baseInfo.trueSizeZ / terrainWHRatio / (AppConstParam.EARTH_LATEST_RADIUS_CACHE * 2f * Mathf.PI));
        vout.x = (v - 0f) / vRatio;
        vout.y = (h - 0f) / hRatio;
        //! マイナスは場所を逆に反転
        if (localRay.x < 0f) vout.x = -vout.x;
        if (localRay.y < 0f) vout.y = -vout.y;
        //! UVマッピングとして、上のXYを使うために0->-1 / -1->0〜0.5->1 / 0.5->0の変換
        vout = Vector2.one - (vout + Vector2.one) / 2.0f;

        return vout;
    }

    //! XY grid空間での距離算出
    private float CalcDistance(Vector2 center, TerrainNode node) {
        float lvdiff = Mathf.Pow(2, node.info.lodLevel - node.baseInfo.minLodLevel);
        float l = node.info.posX / lvdiff;
        float t = node.info.posY / lvdiff;
        float r = (node.info.posX + 1) / lvdiff;
        float b = (node.info.posY + 1) / lvdiff;
        if (Rect.MinMaxRect(l, t, r, b).Contains(center)) {
            return 0;
        }
        Vector2 p;
        p.x = l < center.x && center.x < r ? center.x : center.x < l ? l : r;
        p.y = t < center.y && center.y < b ? center.y : center.y < t ? t : b;
        return (center - p).magnitude;
    }

    /// <summary>
    /// One-shot flag that makes the next CalcLODLevel rebuild its lists. CheckUpdate clears it on
    /// the same call.
    /// </summary>
    private bool forceUpdate = false;
    //! XY grid空間で使っている。
    public void ForceCheckUpdate() {
        forceUpdate = true;
    }
    private int lastLimitLv = -1;
    private int lastLookGrid_x = -1;
    private int lastLookGrid_y = -1;

    /// <summary>
    /// The flag is cleared even when the result is false, so a forced update applies only once.
    /// </summary>
    private bool CheckUpdate(int limitLv, int look_grid_x, int look_grid_y) {
        bool ret = forceUpdate || lastLimitLv != limitLv || lastLookGrid_x != look_grid_x || lastLookGrid_y != look_grid_y;
        forceUpdate = false;
        return ret;
    }

    /// <summary>
    /// Starts true, so a first ViewCulling result of true changes no nodes.
    /// </summary>
    bool beforeCulling = true;

    [ContextMenu("within count")]
    public bool ViewCulling() {
        bool cull = updater.CullingPlaneSameSide(this.topNode.transform.position);
        if (this.beforeCulling != cull) {
            TerrainNode[] nodes = GetAllChildNodes();
            if (nodes != null) {
                int maxCount = nodes.Length;
                for (int i = 0; i < maxCount; i++) {
                    TerrainNode node = nodes[i];
                    node.SetViewCulling(cull);
                }
            }

            this.beforeCulling = cull;
        }
        return cull;
    }

    private void ForceViewCulling() {
        bool cull = updater.CullingPlaneSameSide(this.topNode.transform.position);
        TerrainNode[] nodes = GetAllChildNodes();
        if (nodes != null) {
            int maxCount = nodes.Length;
            for (int i = 0; i < maxCount; i++) {
                TerrainNode node = nodes[i];
                node.SetViewCulling(cull);
            }
        }
        this.beforeCulling = cull;
    }

    /// <summary>
    /// Sets culling to true on every node without updating beforeCulling, so the next ViewCulling
    /// pushes only if its result differs from the stored value.
    /// </summary>
    public void ForceCullingReset()
    {
        TerrainNode[] nodes = this.GetAllChildNodes();
        if (nodes != null)
        {
            int maxCount = nodes.Length;
            for (int i = 0; i < maxCount; i++)
            {
                TerrainNode node = nodes[i];
                node.SetViewCulling(true);
            }
        }
    }

    /// <summary>
    /// Caches raw bytes and bake-map requests per TerrainInfo filename, each with its own reference
    /// count. Every public method does nothing when SystemUtil.CanUseCacheOnMemory is false.
    /// Entries are never removed from the dictionary; Unload only clears their data.
    /// </summary>
    public class DataCacheMng {
        /// <summary>
        /// Data is a struct held in NodeData fields, so the helpers below take it by ref to change
        /// the stored copy rather than a local one.
        /// </summary>
        private struct Data<T> {
            public T data;
            public int refCount;
        }

        private class NodeData {
            public Data<byte[]> rawBytes;
            public Data<ExternalRequest> bakeMap;
            public NodeData() {
            }
        }

        public float lastAccessTime;
        public int usedMemory = 0;
        private Dictionary<string, NodeData> dict = new Dictionary<string, NodeData>();
        private MemoryCounter memCounter = new MemoryCounter();
        private NodeData GetNodeData(TerrainInfo info) {
            string filename = info.filename;
            if (this.dict.ContainsKey(filename)) {
                return this.dict[info.filename];
            }

            return null;
        }

        /// <summary>
        /// Creates and stores an empty entry when none exists for the filename.
        /// </summary>
        private NodeData GetNodeDataGuarantee(TerrainInfo info) {
            NodeData data = this.GetNodeData(info);
            if (data != null) {
                return data;
            }
            data = new NodeData();
            this.dict.Add(info.filename, data);
            return data;
        }

        /// <summary>
        /// Releases entries with no references, or all entries when force is set, and subtracts
        /// their counted size from usedMemory. Returns the total size freed.
        /// </summary>
        public int Unload(bool force = false) {
            int remmemsize = 0;
            foreach (var kva in this.dict) {
                if (force || kva.Value.bakeMap.refCount <= 0) {
                    if (kva.Value.bakeMap.data == null) {
                        continue;
                    }
                    var size = this.memCounter.Remove(kva.Value.bakeMap.data.asset);
                    this.usedMemory -= size;
                    remmemsize += size;
                    SingletonMonoBehaviour<ExternalMng>.instance.Unload(kva.Value.bakeMap.data);
                    kva.Value.bakeMap.data = null;
                }
                if (force || kva.Value.rawBytes.refCount <= 0) {
                    var size = this.memCounter.Remove(kva.Value.rawBytes.data);
                    this.usedMemory -= size;
                    remmemsize += size;
                    kva.Value.rawBytes.data = null;
                }
            }
            return remmemsize;
        }

        /// <summary>
        /// procData lets a bake map count its texture asset rather than the request. The reference
        /// count starts at 1 on the first store, for the caller that cached it.
        /// </summary>
        private void AddData<T>(ref Data<T> data, T inputData, object procData = null) {
            data.data = inputData;
            if (procData == null) {
                procData = inputData;
            }
            this.usedMemory += this.memCounter.Add(procData);
            data.refCount++;
        }

        private void LoadData<T>(ref Data<T> data) {
            data.refCount++;
        }

        private void UnloadData<T>(ref Data<T> data) {
            data.refCount--;
        }

        private void Access() {
            this.lastAccessTime = UnityEngine.Time.realtimeSinceStartup;
        }

        /// <summary>
        /// CacheRawBytes, GetRawBytes and UnloadRawBytes raise or lower the reference count, which
        /// Unload uses to decide what to free, and caching or reading also refreshes
        /// lastAccessTime.
        /// </summary>
        public void CacheRawBytes(TerrainInfo info, Byte[] rawBytes) {
            if (SystemUtil.CanUseCacheOnMemory()) {
                this.Access();
                NodeData data = this.GetNodeDataGuarantee(info);
                AddData(ref data.rawBytes, rawBytes);
            }
        }

        public byte[] GetRawBytes(TerrainInfo info) {
            if (SystemUtil.CanUseCacheOnMemory()) {
                this.Access();
                NodeData data = this.GetNodeData(info);
                if (data != null) {
                    LoadData(ref data.rawBytes);
                    return data.rawBytes.data;
                }
            }
            return null;
        }

        public void UnloadRawBytes(TerrainInfo info) {
            if (SystemUtil.CanUseCacheOnMemory()) {
                NodeData data = this.GetNodeData(info);
                if (data != null) {
                    UnloadData(ref data.rawBytes);
                }
            }
        }

        public bool IsExistRawData(TerrainInfo info) {
            if (SystemUtil.CanUseCacheOnMemory()) {
                NodeData data = this.GetNodeData(info);
                return data != null && (data.rawBytes.data != null);
            }
            return false;
        }

        public void CacheBakeMap(TerrainInfo info, ExternalRequest bakeMap) {
            if (SystemUtil.CanUseCacheOnMemory()) {
                this.Access();
                NodeData data = this.GetNodeDataGuarantee(info);
                AddData(ref data.bakeMap, bakeMap, bakeMap.asset);
            }
        }

        /// <summary>
        /// Reads data.bakeMap.data.asset, so callers check IsExistBakeMap first, as
        /// GenerateBakeMaterials does.
        /// </summary>
        public Texture2D GetBakeMap(TerrainInfo info) {
            if (SystemUtil.CanUseCacheOnMemory()) {
                this.Access();
                NodeData data = this.GetNodeData(info);
                if (data != null) {
                    LoadData(ref data.bakeMap);
                    return (Texture2D)data.bakeMap.data.asset;
                }
            }
            return null;
        }

        public void UnloadBakeMap(TerrainInfo info) {
            if (SystemUtil.CanUseCacheOnMemory()) {
                NodeData data = this.GetNodeData(info);
                if (data != null) {
                    UnloadData(ref data.bakeMap);
                }
            }
        }

        public bool IsExistBakeMap(TerrainInfo info) {
            if (SystemUtil.CanUseCacheOnMemory()) {
                NodeData data = this.GetNodeData(info);
                return data != null && (data.bakeMap.data != null);
            }
            return false;
        }
    }

    /// <summary>
    /// Shared by GenerateBakeMaterials, which caches bake maps, and MyDestroy_ChildTerrainNode,
    /// which releases references to them.
    /// </summary>
    public DataCacheMng dataCache = new DataCacheMng();
}
