/*
 * Boots and runs a set of terrain root nodes. StartBoot loads a layer parameter file and a bunch
 * file, lets terrainSetup build the root nodes, and then starts the TerrainUpdate coroutine. Each
 * frame, TerrainUpdate marks the root node nearest the camera as the detailed one, updates LOD
 * levels and generates tiles in distance order while a memory budget allows. Update runs per-node
 * updates, cache eviction and plane culling, but only once state has reached RUN. The state goes
 * from INITIALIZE to LOADED_DATA after setup, and to RUN after the first root-node generation
 * pass.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using NTerrain.Param;

public class TerrainUpdater : SingletonMonoBehaviour<TerrainUpdater>
{
	#region state
	public enum AssetDownloadState
	{
		None,		//ダウンロード未実行
		Minimum,	//最低限のもの
		Complete,	//完全にダウンロードしました
	}
	/// <summary>
	/// Starts as Complete. AssetDownloadCheck moves it to Minimum once the minimum set has arrived,
	/// then back to Complete once the full set has arrived.
	/// </summary>
	public AssetDownloadState downloadState = AssetDownloadState.Complete;
	#endregion

	// LODレベルの強制チェックフラグ
	private bool forceUpdateLODLevel = false;
	
	// 描画済みの地形情報
	private int lastLoadLODRootNodeIdx = -1;

	#region modVars
	/*
	 * タイルにいろいろつける用の汎用データ
	 */
	private GenerateTerrainMesh.Work _work = new GenerateTerrainMesh.Work();
	/// <summary>
	/// 65 * 65 = 4225 entries. The same single array is returned by generateMeshWorkVertices to
	/// every caller.
	/// </summary>
	private Vector3[] _work_vertices = new Vector3[65 * 65];
	public GenerateTerrainMesh.Work generateMeshWork { get { return _work; } }
	public Vector3[] generateMeshWorkVertices { get { return _work_vertices; } }
	#endregion

	#region memoryAllot
	/*
	 * 厳密なメモリ上限
	 */
	private int memoryAllocatePermissionMB = 40;
	/// <summary>
	/// Held in bytes: TerrainUpdate compares it with memoryAllocatePermissionMB * 1024^2, so 40 MB
	/// becomes 41,943,040. AddMemory and SubMemory adjust it with no clamping.
	/// </summary>
	public int totalMemory = 0;

	//すでに生成されたスキャッタの上限
	private int cacheMemoryAllocatePermissionMB = 16;

	public void AddMemory(int mem)
	{
		totalMemory += mem;
	}
	public void SubMemory(int mem)
	{
		totalMemory -= mem;
	}
	#endregion

	/// <summary>
	/// SwitchTerrainModeCor overrides this for the length of a switch and restores the saved value
	/// afterwards.
	/// </summary>
	public bool createMeshImmediate = false;

	#region fixedLOD
	/*
	* 固定LOD用
	*/
	public int fixedLODLevel = -1;
	#endregion

	#region init
	/*
	 * 同じ地形につき0のはず
	 */
	private int saveCreateMeshImmediate = 0;

	/*
	 * 初期化するのに必要な情報の設定に使います。
	 * 要りそうなスクリプトだけ残しています
	 * リソースのパラメータトランサーとか
	 */
	public TerrainSetup terrainSetup;

	/// <summary>
	/// Set to false while SetupTerrainObjects or ReSetupTerrainObjects is running, and back to true
	/// when either one finishes.
	/// </summary>
	private bool isEndTerrainObjectSetup = false;
	#endregion

	#region shadow
	/*
	 * シャドウを落としている
	 */
	public Mesh shadowPolygon;
	public Material shadowMaterial;
	#endregion

	#region terrainUpdate
	/*
	 * NGUIのupdateタイミングをLateUpdateにしてください。
	 * Updateだと表示に間に合わないときがあります。地形が押しのけられちゃいます。
	 */
	private IEnumerator terrainUpdateIterator = null;
	#endregion

	#region LODNode
	/*
	 * 地形アップデート時に参照する
	 * LODThesshlodTreecodeParamを参照
	 */
	[SerializeField]
	private List<TerrainNode> nodeList = new List<TerrainNode>();

	/*
	 * 大陸ごとのノード
	 */
	[SerializeField]
	private List<TerrainRootNode> rootNodeList = new List<TerrainRootNode>();
	#endregion

	#region cutLOD
	public enum TerrainMode
	{
		// 通常表示
		NORMAL,
		// 簡易表示
		SIMPLE,
	}

	public bool IsNowTerrainSwitch { get; private set; }
	/// <summary>
	/// Runs the switch on CoroutineMng rather than on this component. Every root node whose
	/// terrainName appears in terrainNameArr is given includeMode, and every other root node is
	/// given excludeMode. For example, with names {"a"} and root nodes a and b, a gets includeMode
	/// and b gets excludeMode.
	/// </summary>
	public Coroutine SwitchTerrainMode(string[] terrainNameArr, TerrainMode includeMode, TerrainMode excludeMode, bool minimumCoroutine = true, bool forceImmediate = false)
	{
		return CoroutineMng.Start(SwitchTerrainModeCor(terrainNameArr, includeMode, excludeMode, minimumCoroutine, forceImmediate));
	}
	private IEnumerator SwitchTerrainModeCor(string[] terrainNameArr, TerrainMode includeMode, TerrainMode excludeMode, bool minimumCoroutine = true, bool forceImmediate = false)
	{
		// Takes a token from the shared static counter. Any newer switch increments the counter,
		// so this coroutine ends at the token check after its current wait.
		int uniqueId = ++coroutineUniqueId;
		IsNowTerrainSwitch = true;
		if (terrainNameArr == null) yield break;
		// 0 means no value is saved, 1 means true was saved and -1 means false. Only the first of
		// several overlapping switches saves a value, so the forced value is never saved in place
		// of the original.
		if (saveCreateMeshImmediate == 0)
		{
			saveCreateMeshImmediate =  SingletonMonoBehaviour<TerrainUpdater>.instance.createMeshImmediate ? 1 : -1;
		}
		SingletonMonoBehaviour<TerrainUpdater>.instance.createMeshImmediate = forceImmediate;
		if (!forceImmediate)
		{
			// Sequential path: each node is handled in list order, and the mode request waits
			// until both of the node's load states have left Loading.
			int targetMaxCount = terrainNameArr.Length;
			int maxCount = rootNodeList.Count;
			for (int i = 0; i < maxCount; ++i)
			{
				var rootNode = rootNodeList[i];
				if (rootNode == null) continue;
				bool find = false;
				for (int j = 0; j < targetMaxCount; ++j)
				{
					var target = terrainNameArr[j];
					if (string.Equals(target, rootNode.baseInfo.terrainParam.terrainName))
					{
						find = true;
						break;
					}
				}
				while (rootNode.loadStateOtherNode == TerrainRootNode.LoadState.Loading || rootNode.loadStateTopNode == TerrainRootNode.LoadState.Loading)
				{
					yield return null;
				}
				// Stop if a newer switch has started while this one was waiting.
				if (uniqueId != coroutineUniqueId) yield break;
				if (find)
				{
					var cor = rootNode.RequestTerrainMode(includeMode, minimumCoroutine);
					if (cor != null)
					{
						yield return cor;
					}
				}
				else
				{
					var cor = rootNode.RequestTerrainMode(excludeMode, minimumCoroutine);
					if (cor != null)
					{
						yield return cor;
					}
				}
			}
		}
		else
		{
			// Immediate path: requests go to all nodes first and are awaited afterwards, so the
			// total wait is roughly that of the slowest request rather than the sum of all of
			// them.
			var corList = new List<Coroutine>();
			int targetMaxCount = terrainNameArr.Length;
			int maxCount = rootNodeList.Count;
			for (int i = 0; i < maxCount; ++i)
			{
				var rootNode = rootNodeList[i];
				if (rootNode == null) continue;
				bool find = false;
				for (int j = 0; j < targetMaxCount; ++j)
				{
					var target = terrainNameArr[j];
					if (string.Equals(target, rootNode.baseInfo.terrainParam.terrainName))
					{
						find = true;
						break;
					}
				}
				if (find)
				{
					corList.Add(rootNode.RequestTerrainMode(includeMode, minimumCoroutine));
				}
				else
				{
					corList.Add(rootNode.RequestTerrainMode(excludeMode, minimumCoroutine));
				}
			}
			int corMaxCount = corList.Count;
			for (int i = 0; i < corMaxCount; ++i)
			{
				if (corList[i] != null)
				{
					yield return corList[i];
				}
			}
		}
		// Restores the saved createMeshImmediate and clears the slot, so the next switch saves a
		// fresh value.
		if (saveCreateMeshImmediate != 0)
		{
			SingletonMonoBehaviour<TerrainUpdater>.instance.createMeshImmediate = saveCreateMeshImmediate > 0;
			saveCreateMeshImmediate = 0;
		}
		IsNowTerrainSwitch = false;
	}
	#endregion

	public Layer layer { get; private set; }

	/// <summary>
	/// Holds the active layer parameter set, the selected layer name, and the camera follow
	/// distance and elevation derived from that layer.
	/// </summary>
	public class Layer
	{
		public float latestCamFollowDistance;
		public float latestCamFollowElevation;
		private string _nowLayerName;
		
		public NTerrain.Param.TerrainLayerParam.Param nowLayerParam
		{
			get
			{
				// Valid only after the setter has accepted a name. Until then _nowLayerName is
				// null and the dictionary lookup cannot succeed.
				return layer == null ? null : layer.dict[nowLayerName];
			}
		}

		public TerrainLayerParam layer { get; private set; }
		public string nowLayerName
		{
			get { return _nowLayerName; }
			// The setter ignores values set before Initialize, null values and names that are not
			// keys in layer.dict. An accepted name immediately resets the camera follow values to
			// that layer's defaults.
			set
			{
				if (layer != null)
				{
					if (value != null)
					{
						// はいるならセットする
						if (layer.dict.ContainsKey(value))
						{
							_nowLayerName = value;
							SetDefaultParam();
						}
					}
				}
			}
		}

		public void Initialize(TerrainLayerParam _layer)
		{
			layer = _layer;
			// Selects "ground" as the starting layer; StartBoot may later replace it with the
			// bunch file's layerName.
			nowLayerName = "ground";
		}
		public void SetDefaultParam()
		{
			latestCamFollowDistance = nowLayerParam.camFollowDistance;
			latestCamFollowElevation = nowLayerParam.camFollowElevation;
		}
		public void Set(float camFollowDistance, float camFollowElevation)
		{
			latestCamFollowDistance = camFollowDistance;
			latestCamFollowElevation = camFollowElevation;
		}
	}
	public BunchCtrl bunchCtrl { get; private set; }

	/// <summary>
	/// Chooses one of two fixed bunch file paths by index.
	/// </summary>
	public class BunchCtrl
	{
		private int _nowIdx = 0;
		private string[] map = new string[] { "Terrain/Bunch/dungeon.txt", "Terrain/Bunch/default.txt" };
		public int nowIdx
		{
			get
			{
				return _nowIdx;
			}
			set
			{
				// Clamps the index into 0..map.Length-1, so setting 5 gives 1 and setting -3 gives
				// 0.
				_nowIdx = Mathf.Max(Mathf.Min(value, map.Length - 1), 0);
			}
		}

		public string nowBunchName { get { return map[nowIdx]; } }
	}
	#region privateMethod
	/// <summary>
	/// Static, so the counter is shared by every coroutine started by SwitchTerrainModeCor.
	/// </summary>
	static private int coroutineUniqueId = 0;
	
	public Status state { get; private set; }
	/// <summary>
	/// The state starts at INITIALIZE, the enum's zero value.
	/// </summary>
	public class Status
	{
		public enum State
		{
			INITIALIZE , // 指定地形ファイルの読み込み中
			LOADED_DATA , // 指定地形ファイルより、登録地形を見つけた
			RUN, // ランしてるときにしか更新されない

		}
		State state;
		public Status()
		{
		}
		public bool IsRun() { return state == State.RUN; }
		/// <summary>
		/// True for both LOADED_DATA and RUN, so parameter lookups are allowed before the update
		/// loop starts.
		/// </summary>
		public bool IsSettledData() { return state == State.RUN || state == State.LOADED_DATA; }

		public void Set(State _state)
		{
			state = _state;
		}
	}
	/// <summary>
	/// Creates bunchCtrl and state here so that both exist before Start or any external caller uses
	/// them. If the PlayerPrefs int "DbgEnableTerrain" is nonzero, the parent GameObject is
	/// deactivated.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		bunchCtrl = new BunchCtrl();
		state = new Status();
		if (PlayerPrefs.GetInt("DbgEnableTerrain", 0) != 0 && gameObject.transform.parent != null)
		{
			gameObject.transform.parent.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Boots from the planet's bunch file, for example m_planetID "x" gives "Terrain/Bunch/x.txt".
	/// Download tracking starts only after the boot coroutine has finished.
	/// </summary>
	IEnumerator Start()
	{
		if (!AppTerrainUtil.IsTerrainActive()) yield break;
		yield return StartCoroutine(StartBoot("Terrain/Bunch/" + Scene.instance.m_planetID + ".txt", true));
		CoroutineMng.Start(AssetDownloadCheck());
	}
	#endregion
	IEnumerator AssetDownloadCheck()
	{
		yield return SingletonMonoBehaviour<AssetDownloader>.instance.WaitDownload(eLOAD_FILEMAP.TERRAIN_MIN);
		downloadState = AssetDownloadState.Minimum;
		yield return SingletonMonoBehaviour<AssetDownloader>.instance.WaitDownload(eLOAD_FILEMAP.TERRAIN);
		downloadState = AssetDownloadState.Complete;
	}
	public bool isAssetCompletely { get { return downloadState == AssetDownloadState.Complete; } }
	#region LoadAssets
	public TerrainRootNode[] GetRootNodeArr()
	{
		return rootNodeList.ToArray();
	}
	/// <summary>
	/// Linear search that returns the first root node with a matching terrainName, or null when
	/// none matches.
	/// </summary>
	public TerrainBaseInfo GetTerrainInfo(string terrainName)
	{
		var cnt = rootNodeList.Count;
		for (var idx = 0; idx < cnt; ++idx)
		{
			if (terrainName == rootNodeList[idx].baseInfo.terrainParam.terrainName)
			{
				return rootNodeList[idx].baseInfo;
			}
		}
		return null;
	}
	public bool IsParamLoaded()
	{
		return state.IsSettledData();
	}
	public bool IsExist(string terrainName)
	{
		return GetTerrainInfo(terrainName) != null;
	}
	#endregion
	#region Update
	[ContextMenu("BOOT")]
	public Coroutine Boot(string filepath, bool destroyOldNode)
	{
		// Boot is allowed only from RUN. Setting INITIALIZE at once makes any further Boot call
		// return null until the new boot reaches RUN again.
		if (CanBoot())
		{
			state.Set(Status.State.INITIALIZE);
			return StartCoroutine(StartBoot(filepath, destroyOldNode));
		}
		return null;
	}
	public bool CanBoot()
	{
		return state.IsRun();
	}
	/// <summary>
	/// Null entries are skipped, so an empty list gives true. The loop stops at the first node that
	/// is not minimally loaded.
	/// </summary>
	public bool IsLoadedMinimum()
	{
		var result = true;
		var maxCount = rootNodeList.Count;
		for (var i = 0; i < maxCount; ++i)
		{
			var rootNode = rootNodeList[i];
			if(rootNode == null) continue;
			if (!rootNode.IsLoadedMinimum())
			{
				result = false;
				break;
			}
		}
		return result;
	}
	[ContextMenu("poor")]
	private void Poor()
	{
		SetLowestTerrainMode(true);
	}

	[ContextMenu("Beautiful")]
	private void Beautiful()
	{
		SetLowestTerrainMode(false);
	}

	public void SetLowestTerrainMode(bool enable)
	{
		for (int i = 0, imax = rootNodeList.Count; i < imax; ++i)
		{
			var node = rootNodeList[i];
			// Unity's bool conversion on the node also skips root nodes that have been destroyed.
			if (!node) continue;
			node.forceLoadMinLODLevel = enable;
		}
	}
	/// <summary>
	/// Leaves early when terrainSetup is null, when the layer file is empty, or when the bunch file
	/// yields no parameters. Waits until dbPlanet is valid before doing anything else.
	/// </summary>
	IEnumerator StartBoot(string terrainBunchFilename, bool destroyOldNode)
	{
		if (terrainSetup == null) yield break;

		//中継用アド君
		string additionalPath = string.Empty;

		while (!dbPlanet.instance.IsValid())
		{
			yield return new WaitForEndOfFrame();
		}
		// Stops the previous update loop before the node list is cleared or hidden.
		if (terrainUpdateIterator != null)
		{
			StopCoroutine(terrainUpdateIterator);
		}
		if (destroyOldNode)
		{
			Clear();
		}
		else
		{
			SetVisibleAllNode(false);
		}
		layer = new Layer();
		{
			// additionalPath is empty, so the files are loaded from the paths exactly as given.
			string filepath = additionalPath + "Terrain/param_system_layer.txt";
			var unit = ExternalMng.instance.LoadAssetWWW(filepath, 10, eLOAD_PATH.PATH_LOCAL);
			while (!unit.IsLoaded())
			{
				yield return new WaitForEndOfFrame();
			}
			if (!string.IsNullOrEmpty(unit.text))
			{
				string strtext = unit.text;
				// The decoded bytes replace the raw text; unit.text is used only for the emptiness
				// check.
				strtext = NetworkUtil.DecodeFileString(unit.bytes, false, 32);
				layer.Initialize(new TerrainLayerParam(strtext));
			}
			else
			{
				yield break;
			}
			ExternalMng.instance.Unload(unit);
		}
		// Every layer takes the planet radius, and its ground height is the negated radius, or
		// -(radius - 0.1) for the "prepro" planet. For example, radius 100 gives -100 or -99.9.
		foreach (var pair in layer.layer.dict)
		{
			pair.Value.radius = Scene.instance.m_planetEntity.radius;
			if(Scene.instance.m_planetID == "prepro")
			{
				pair.Value.groundHeight = -(Scene.instance.m_planetEntity.radius - 0.1f);
			}else{
				pair.Value.groundHeight = -Scene.instance.m_planetEntity.radius;
			}
		}
		// Runs after every layer's radius has been set.
		AppTerrainUtil.CacheLatestRadius();
		TerrainBunchParam loadParam = null;
		{
			string bunchfilepath = additionalPath + terrainBunchFilename;
			var unit = ExternalMng.instance.LoadAssetWWW(bunchfilepath, 10, eLOAD_PATH.PATH_LOCAL);
			while (!unit.IsLoaded())
			{
				yield return new WaitForEndOfFrame();
			}
			if (!string.IsNullOrEmpty(unit.text))
			{
				string strtext = unit.text;
				strtext = NetworkUtil.DecodeFileString(unit.bytes, false, 32);
				loadParam = new TerrainBunchParam(strtext);
			}
			if (loadParam == null)
			{
				yield break;
			}

			// If the bunch's layerName is not a layer key, the setter ignores it and "ground"
			// stays selected.
			layer.nowLayerName = loadParam.layerName;
			ExternalMng.instance.Unload(unit);
		}
		{
			// The loops below read rootNodeList only after Setup has finished; the state then
			// moves to LOADED_DATA.
			yield return StartCoroutine(terrainSetup.Setup(loadParam));
			state.Set(Status.State.LOADED_DATA);



			// For a dungeon bunch, the move limit goes to the first root node whose GameObject
			// name contains "russia". For any other bunch the move limit is cleared.
			if (terrainBunchFilename.Contains("dungeon"))
			{
				for (int i = 0; i < rootNodeList.Count; ++i)
				{
					if (rootNodeList[i].name.Contains("russia"))
					{
						AppTerrainUtil.SetTerrainForMoveLimit(rootNodeList[i]);
						break;
					}
				}
			}
			else
			{
				AppTerrainUtil.SetTerrainForMoveLimit(null);
			}
			// Shows every root node whose paramFilepath matches a path listed in the bunch. Other
			// nodes keep their current visibility, which is hidden if SetVisibleAllNode(false) ran
			// above.
			for (int i = 0; i < rootNodeList.Count; ++i)
			{
				for (int j = 0; j < loadParam.dataList.Length; ++j)
				{
					if (string.Equals(rootNodeList[i].baseInfo.paramFilepath , loadParam.dataList[j].path))
					{
						rootNodeList[i].SetVisible(true);
					}
				}
			}
			ApplySSAOParameter();
			// Loads data for the shown nodes one at a time, running the regular GC check after
			// each.
			for(int i = 0; i < rootNodeList.Count; ++i)
			{
				var node = rootNodeList[i];
				if (node && !node.status.isHide())
				{
					node.topNode.SetRendering(true);
					yield return StartCoroutine(node.LoadData());
					SystemUtil.RunRegularlyGC();
				}
			}
		}

		//ツリーを作る
		terrainUpdateIterator = TerrainUpdate();
		// The iterator is kept so that the next StartBoot can stop it.
		StartCoroutine(terrainUpdateIterator);

		//ツリーが生成されて、地形ができてから地形のノードを作ってあげる
		StartCoroutine(SetupTerrainObjects());
		//影ポリ生成
		{
			// Builds a flat mesh on the y = 0 plane from seven points, with its triangles fanned
			// around vertex 2 at the origin. UploadMeshData(true) releases the CPU-side copy, so
			// the mesh data can no longer be read from script.
			shadowPolygon = new Mesh();
			shadowPolygon.name = "ShadowMesh";
			shadowPolygon.vertices = new Vector3[] {
			new Vector3(0.5f, 0.0f, -1.0f),
			new Vector3(1.0f, 0.0f, 0.0f),
			new Vector3(0.0f, 0.0f, 0.0f),
			new Vector3(0.5f, 0.0f, 1.0f),
			new Vector3(-0.5f, 0.0f, 1.0f),
			new Vector3(-1.0f, 0.0f, 0.0f),
			new Vector3(-0.5f, 0.0f, -1.0f),
			};
			shadowPolygon.triangles = new int[]
			{
				0,1,2,
				1,3,2,
				1,3,2,
				3,4,2,
				4,5,2,
				5,6,2,
				6,0,2,
			};
			shadowPolygon.RecalculateBounds();
			shadowPolygon.UploadMeshData(true);
			shadowMaterial = new Material(Shader.Find("Custom/OnlyCastShadow"));
		}
	}
	/// <summary>
	/// Sets up the object manager of each root node that is not yet initialized, one node at a
	/// time. If any such node has runObjMng off, the night-light notification is skipped;
	/// Cor_RunObjMng sends it later.
	/// </summary>
	private IEnumerator SetupTerrainObjects()
	{
		isEndTerrainObjectSetup = false;
		bool sendNLOM = true;
		{
			for (int i = 0; i < rootNodeList.Count; ++i)
			{
				var node = rootNodeList[i];
				if (node && !node.objInitialized)
				{
					if (node.runObjMng)
					{
						yield return StartCoroutine(node.SetupObjectMng());
					}
					else
					{
						sendNLOM = false;
					}
				}
			}
		}
		if (sendNLOM && GraphicsUtil.enableNightLight)
		{
			NightLightObjectMng.instance.AfterSetupAllTerrainObjects();
		}
		isEndTerrainObjectSetup = true;
	}

	public bool IsEndTerrainObjectSetup()
	{
		return isEndTerrainObjectSetup;
	}

	/// <summary>
	/// Re-runs object-manager setup for every live root node in order, with no check on
	/// objInitialized.
	/// </summary>
	private IEnumerator ReSetupTerrainObjects()
	{
		isEndTerrainObjectSetup = false;

		for (int i = 0; i < rootNodeList.Count; ++i)
		{
			var node = rootNodeList[i];
			if (node)
			{
				yield return StartCoroutine(node.ReSetupObjectMng());
			}
		}
		isEndTerrainObjectSetup = true;
	}

	/// <summary>
	/// Only sets a flag. TerrainUpdate consumes it on its next pass through
	/// ExecForceUpdateLODLevel.
	/// </summary>
	public void ForceUpdateLODLevel()
	{
		forceUpdateLODLevel = true;
	}
	private void ExecForceUpdateLODLevel()
	{
		if (forceUpdateLODLevel)
		{
			for (int i = 0, imax = rootNodeList.Count; i < imax; ++i)
			{
				var node = rootNodeList[i];
				if (!node) continue;
				node.ForceCheckUpdate();
			}
			// Cleared after the loop, so a single request forces one check per node.
			forceUpdateLODLevel = false;
		}
	}

	/*
	 * Update
	 */
	IEnumerator TerrainUpdate()
	{
		//一番詳細を描画
		{
			// First pass: for each shown root node in order, generate it and test the view volume.
			// LOD object generation is started without being awaited.
			int maxCount = rootNodeList.Count;
			for (int i = 0; i < maxCount; ++i)
			{
				var rootNode = rootNodeList[i];
				if (rootNode && !rootNode.status.isHide())
				{
					yield return StartCoroutine(rootNode.Cor_GenerateRootNode());
					rootNode.CheckViewVolume();
					StartCoroutine(rootNode.Cor_GenerateLODObjects());
				}
			}
		}
		// RUN is set only after every shown root node has been generated, which is what enables
		// Update and Boot.
		state.Set(Status.State.RUN);
		
		bool beforeIsCreateTree = false;
		while (true)
		{
			// While COMMON_UPDATE_FLAG is false, the loop only waits a frame, so no LOD or tile
			// work takes place.
			if (COMMON_UPDATE_FLAG == false)
			{
				yield return new WaitForEndOfFrame();
				continue;
			}

			bool createTree = false;
			/*
			 * 一番カメラに近い距離のノードから更新する
			 */
			int nearestNodeIdx = -1;
			float nearestLen = float.MaxValue;

			float nearest2ndLen = float.MaxValue;
			{
				int maxCount = rootNodeList.Count;
				for (int i = 0; i < maxCount; ++i)
				{
					var rootNode = rootNodeList[i];
					if (rootNode && !rootNode.status.isHide())
					{
						// The surface distance is scaled down by the node's size factor. For
						// example, 300 with factor 2 gives 150, which is nearer than 200 with
						// factor 1, so larger terrains count as nearer.
						var len = rootNode.distance2Camera_Surface / rootNode.baseInfo.trueSizeFactor;
						if (len < nearestLen)
						{
							nearest2ndLen = nearestLen;
							nearestLen = len;
							nearestNodeIdx = i;
						}
						else if(len < nearest2ndLen)
						{
							nearest2ndLen = len;
						}
					}
				}

				// Detail is reassigned when a force was requested or when the nearest node has
				// changed to a valid index. Otherwise the previous assignment is kept.
				bool changeLODLevel = true;
				if (forceUpdateLODLevel)
				{
					changeLODLevel = true;
				}
				else if (lastLoadLODRootNodeIdx != nearestNodeIdx && nearestNodeIdx >= 0 && nearestNodeIdx < maxCount)
				{
					changeLODLevel = true;
				}
				else
				{
					changeLODLevel = false;
				}
				if (changeLODLevel)
				{
					for (int i = 0; i < maxCount; ++i)
					{
						var rootNode = rootNodeList[i];
						if (rootNode && !rootNode.status.isHide())
						{
							// Exactly one shown node, the nearest, gets isDetail; hidden nodes
							// keep their previous value.
							rootNode.isDetail = (i == nearestNodeIdx);
						}
					}
					ExecForceUpdateLODLevel();
					createTree = true;
				}
			}

			/*
			 * フラグを立てられた場合はupdate()でLODレベルの変更を行います
			 */
			bool isDebugIgnoreMemoryAllocate = false;
			{
				int maxCount = rootNodeList.Count;
				for (int i = 0; i < maxCount; ++i)
				{
					var rootNode = rootNodeList[i];
					if (rootNode && !rootNode.status.isHide())
					{
						rootNode.UpdateLODLevel();
						rootNode.CheckViewVolume();
						// If any shown node forces its maximum LOD level, the memory limit below
						// is bypassed.
						isDebugIgnoreMemoryAllocate = isDebugIgnoreMemoryAllocate || rootNode.forceLoadMaxLODLevel;
					}
				}
			}
			//新しいタイルが作られそう
			var saveIsCreateTree = IsCreateTree();
			// Acts when the LOD target changed while IsCreateTree is true, or when IsCreateTree
			// itself changed since the last frame. When true, the nearest node's object manager is
			// reinitialized; when false, the previous frame's node has its object manager
			// destroyed.
			if (createTree && saveIsCreateTree || beforeIsCreateTree != saveIsCreateTree)
			{
				if (saveIsCreateTree)
				{
					// nearestNodeIdx is -1 when no root node is visible, so the index is checked
					// before it is used.
					if (nearestNodeIdx >= 0 && rootNodeList[nearestNodeIdx].objMng)
					{
						CoroutineMng.Start(rootNodeList[nearestNodeIdx].objMng.ReInitialize());
					}
				}
				else
				{
					if (lastLoadLODRootNodeIdx >= 0 && rootNodeList[lastLoadLODRootNodeIdx].objMng != null)
					{
						//切り詰め的な
						rootNodeList[lastLoadLODRootNodeIdx].objMng.SafeDestroy();
					}
				}
			}
			// Updated only after the block above, so that block sees the previous frame's index.
			lastLoadLODRootNodeIdx = nearestNodeIdx;
			beforeIsCreateTree = saveIsCreateTree;

			/*
			 * メモリ使用量オーバーしてるよー
			 */
			if (isDebugIgnoreMemoryAllocate || totalMemory <= memoryAllocatePermissionMB * Mathf.Pow(1024, 2))
			{
				var updateNodes = GetSortViewRootNodes();
				if (updateNodes != null)
				{
					int maxCount = updateNodes.Length;
					for (int i = 0; i < maxCount; ++i)
					{
						var node = updateNodes[i];
						if (node != null && !node.status.isHide())
						{
							// Waits for the node's top-node loading before generating any of its
							// tiles.
							var cor = node.GetCoroutine_LoadingTopNode();
							if (cor != null)
							{
								yield return cor;
							}
							if (node.IsExistGenerateList())
							{
								//trueになるまでまちますよー
								ReturnValue<bool> isGenerated = new ReturnValue<bool>();
								yield return StartCoroutine(node.Cor_GenerateTerrain(isGenerated));
								/*
                                 * 生成もやってあげるよー
                                 */
								if (!isGenerated.output) // 書き込みありですよー
								{
									// A failed generation stops processing of the remaining,
									// farther nodes for this frame.
									break;//生成できなかったよー
								}
							}
						}
					}
				}
			}

			yield return new WaitForEndOfFrame();
		}
	}
	/*
	 * 生成されたツリーが有効ならTrueを返す
	 */
	public bool GenerateTargetTree()
	{
		// Returns true only after it has started ReInitialize on the last detailed node's ready
		// object manager. Cor_GenerateTargetTree polls this once per frame until it succeeds.
		if (lastLoadLODRootNodeIdx < 0) 
			{
				return false;
			}
			if (rootNodeList[lastLoadLODRootNodeIdx].objMng != null)
			{
				if (rootNodeList[lastLoadLODRootNodeIdx].objMng.IsReadyGenerate())
				{
					CoroutineMng.Start(rootNodeList[lastLoadLODRootNodeIdx].objMng.ReInitialize());
					return true;
				}
			}
			return false;
	}
	euiMapScaleBar euiMSB;
	euiMapScaleBar msbScene;
	/// <summary>
	/// The scale bar scene is looked up again on every call until it is found; until then the
	/// result is false. Slider indices 0 to 2 count as true.
	/// </summary>
	bool IsCreateTree()
	{
		//詳細プロセス
		if (euiMSB == null)
		{
			euiMSB = nguiMng.instance.GetScene<euiMapScaleBar>();
			if (euiMSB == null)
			{
				return false;
			}
		}
		if(euiMSB.GetSliderScaleIdx() <= 2)
		{
			return true;
		}
		return false;
	}
	void Update()
	{
		// Nothing runs until TerrainUpdate has set RUN.
		if(state.IsRun() == false)
		{
			return;
		}
		if(COMMON_UPDATE_FLAG == false)
		{
			return;
		}
		for (int i = 0, imax = rootNodeList.Count; i < imax; ++i)
		{
			var node = rootNodeList[i];
			if (node && !node.status.isHide())
			{
				node.MyUpdate();
			}
		}
		// Eviction is triggered when cached data exceeds 16 MB, which is 16,777,216 bytes, and it
		// also aims for 16 MB.
		if (SystemUtil.CanUseCacheOnMemory() && CheckNeedUnloadCache())
		{
			UnloadCache(cacheMemoryAllocatePermissionMB);
		}
		Culling();

	}
	/// <summary>
	/// Sums dataCache.usedMemory over all non-null root nodes, in bytes.
	/// </summary>
	private int GetUsedCacheMemorySize()
	{
		int mem = 0;
		int maxCount = rootNodeList.Count;
		for (int i = 0; i < maxCount; ++i)
		{
			var node = rootNodeList[i];
			if (node != null)
				mem += node.dataCache.usedMemory;
		}
		return mem;
	}
	#endregion
	#region draw
	/// <summary>
	/// Gets the sort view root nodes.
	/// 描画可能な地形のRootNode群を取得
	/// </summary>
	/// <returns>ソート済み配列</returns>
	private TerrainRootNode[] GetSortViewRootNodes()
	{
		// Insertion sort by distance2Camera, nearest first. Because the comparison is strict, a
		// tie goes after the earlier entry. For example, distances 5, 2, 8 end as [2, 5, 8]. Nodes
		// outside the view volume or at LOD level 0 are left out, and an empty result returns
		// null.
		var retList = new List<TerrainRootNode>();
		for (int i = 0, imax = rootNodeList.Count; i < imax ; ++i)
		{
			var rootNode = rootNodeList[i];
			if (rootNode)
			{
				if (!rootNode.isInViewVolume)
				{
					continue;
				}
				if (rootNode.GetLODLevel() == 0)
				{
					continue;
				}
				float distance = rootNode.distance2Camera;
				bool isRegisted = false;
				int retListMaxCount = retList.Count;
				for (int x = 0; x < retListMaxCount; ++x)
				{
					if (distance < retList[x].distance2Camera)
					{
						retList.Insert(x, rootNode);
						isRegisted = true;
						break;
					}
				}
				if (!isRegisted)
				{
					retList.Insert(retListMaxCount, rootNode);
				}
			}
		}
		if (retList.Count > 0)
		{
			return retList.ToArray();
		}
		return null;
	}

	/*
	 * 現在のCameraで指定した位置の地形の高さを参照してきます。
	 */
	public float GetCurrentHeight(Vector3 xyzPos)
	{
		// Each node overwrites bounds through its out parameter, and the loop stops at the first
		// node that yields a transform. The height is then read from the TerrainNode on that
		// transform, with 0 returned when none is found.
		NWithinTheBounds bounds = null;
		for(int idx = 0, length = rootNodeList.Count; idx < length; ++idx)
		{
			var node = rootNodeList[idx];
			if(node)
			{
				node.WithinTheBounds(xyzPos, out bounds);
				if(bounds != null && bounds.transform != null)
				{
					break;
				}
			}
		}
		if(bounds != null && bounds.transform != null)
		{
			var tn = bounds.transform.GetComponent<TerrainNode>();
			if (tn != null)
			{
				return tn.mostOfHeight;
			}
		}
		return 0.0f;
	}
	#endregion

	#region addtionalSetting
	public void AddTerrainRootNode(TerrainRootNode root)
	{
		rootNodeList.Add(root);
	}
	public void AddTerrainNode(TerrainNode node)
	{
		nodeList.Add(node);
	}
	#endregion

	#region reset
	/// <summary>
	/// Destroys each root node and then empties both lists. StartBoot calls this when replacing the
	/// old nodes.
	/// </summary>
	public void Clear()
	{
		for (int i = 0, imax = rootNodeList.Count; i < imax; ++i)
		{
			var node = rootNodeList[i];
			if (node != null)
			{
				node.MyDestroy();
			}
		}
		rootNodeList.Clear();
		nodeList.Clear();
	}
	#endregion
	public void SetVisibleAllNode(bool visible)
	{
		for (int i = 0, imax = rootNodeList.Count; i < imax; ++i)
		{
			// Goes through the index overload, which can also start generation.
			SetVisibleNode(i, visible);
		}
	}
	/// <summary>
	/// Matches on terrainName and changes only the first match. Unlike the index overload, it never
	/// starts root-node generation.
	/// </summary>
	public void SetVisibleNode(string name, bool visible)
	{
		for (int i = 0, imax = rootNodeList.Count; i < imax; ++i)
		{
			TerrainRootNode node = rootNodeList[i];
			if(node != null && node.baseInfo.terrainParam.terrainName == name)
			{
				node.SetVisible(visible);
				break;
			}
		}
	}

	private void SetVisibleNode(int idx, bool visible)
	{
		var tn = rootNodeList[idx];
		if (tn != null)
		{
			tn.SetVisible(visible);
			// Showing a node whose top node has never started loading starts its generation.
			if (visible && tn.loadStateTopNode == TerrainRootNode.LoadState.None)
			{
				StartCoroutine(tn.Cor_GenerateRootNode());
			}
		}
	}
	/// <summary>
	/// Compares paramFilepath, not terrainName, so the result can differ from IsExist for the same
	/// string.
	/// </summary>
	public bool CheckExist(string terrainName)
	{
		for (int i = 0, imax = rootNodeList.Count; i < imax; ++i)
		{
			TerrainRootNode node = rootNodeList[i];
			if (node != null && string.Equals(node.baseInfo.paramFilepath, terrainName))
			{
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Selection uses only the ray origin: a node is returned when its collider position lies
	/// within trueSizeX of that origin.
	/// </summary>
	public List<TerrainRootNode> GetRaycastInsideNode(Ray ray, float distance)
	{
		var retList = new List<TerrainRootNode>();
		var cnt = rootNodeList.Count;
		for (int idx = 0; idx < cnt; ++idx)
		{
			var node = rootNodeList[idx];
			var meshSize = node.baseInfo.trueSizeX;
			if (Vector3.Distance(node.goCollider.transform.position, ray.origin) <= meshSize)
			{
				retList.Add(node);
			}
		}
		return retList;
	}
	/// <summary>
	/// Returns the result from the first node with the given terrainName that reports success.
	/// Otherwise output stays Vector3.zero and the method returns false.
	/// </summary>
	public bool GetKabezuriVector(out Vector3 output, string terrainName, Vector3 vec, float maxAngle)
	{
		output = Vector3.zero;
		var maxCount = rootNodeList.Count;
		for (int idx = 0; idx < maxCount; ++idx)
		{
			var rootNode = rootNodeList[idx];
			if (rootNode.baseInfo.terrainParam.terrainName == terrainName)
			{
				if (rootNode.GetKabezuriVector(out output, vec, maxAngle))
				{
					return true;
				}
			}
		}
		return false;
	}
	/// <summary>
	/// Takes every SSAO setting from the current layer, so the layer name must already be set.
	/// </summary>
	private void ApplySSAOParameter()
	{
		GraphicsUtil.SetSSAORadius(layer.nowLayerParam.ssaoRadius);
		GraphicsUtil.SetSSAOOcclusionIntensity(layer.nowLayerParam.ssaoIntensity);
		GraphicsUtil.SetSSAOBlur(layer.nowLayerParam.ssaoBlur);
		GraphicsUtil.SetSSAODownSampling(layer.nowLayerParam.ssaoDownSampling);
		GraphicsUtil.SetSSAOOcclusionAttenuation(layer.nowLayerParam.ssaoAttenuation);
		GraphicsUtil.SetSSAOMinZ(layer.nowLayerParam.ssaoMinZ);
	}
	public void ResetTerrainObject()
	{

	}
	[ContextMenu("run objmng")]
	public void RunObjMng()
	{
		CoroutineMng.Start(Cor_RunObjMng());
	}
	/// <summary>
	/// Enables object managers one node at a time, then sends the night-light notification whenever
	/// night lights are enabled.
	/// </summary>
	IEnumerator Cor_RunObjMng()
	{
		int maxCount = rootNodeList.Count;
		for(int i = 0; i < maxCount; ++i)
		{
			TerrainRootNode root = rootNodeList[i];
			if(root != null)
			{
				yield return root.SetEnableRunObjMng();
			}
		}
		if (GraphicsUtil.enableNightLight)
		{
			NightLightObjectMng.instance.AfterSetupAllTerrainObjects();
		}
	}
	IEnumerator Cor_GenerateTargetTree()
	{
		while(GenerateTargetTree() != true)
		{
			yield return null;
		}
	}
	public void GenerateTargetTree_while()
	{
		CoroutineMng.Start(Cor_GenerateTargetTree());
	}
	/*
	 * メモリ使用量によるキャッシュの開放
	 */
	private bool CheckNeedUnloadCache()
	{
		// The MB setting is converted to bytes for the comparison: 16 * 1024 * 1024 = 16,777,216.
		if (cacheMemoryAllocatePermissionMB * 1024 * 1024 < GetUsedCacheMemorySize())
		{
			return true;
		}
		return false;
	}
	/*
	 * キャッシュで消せるやつ消す・
	 * 消したサイズを返す
	 */
	private int UnloadCache(int targetMemoryMB)
	{
		// A target of zero or less unloads nothing and returns 0.
		if (targetMemoryMB <= 0)
			return 0;
		int unloadSize = 0;
		int beforeTotal = GetUsedCacheMemorySize();
		int maxCount = rootNodeList.Count;
		var sortedNodeList = new List<TerrainRootNode>();
		for (int i = 0; i < maxCount; ++i)
		{
			sortedNodeList.Add(rootNodeList[i]);
		}
		// Orders the nodes by lastAccessTime with the least recent first, so the oldest caches are
		// dropped first.
		sortedNodeList.Sort((TerrainRootNode a, TerrainRootNode b) => { return (int)(a.dataCache.lastAccessTime - b.dataCache.lastAccessTime); });
		for (int i = 0; i < maxCount; ++i)
		{
			var node = sortedNodeList[i];
			if (node != null)
			{
				int size = node.dataCache.Unload(false);
				unloadSize += size;
				// Stops once the remaining size falls below the target. For example, with 20 MB
				// used and a 16 MB target, unloading 3 MB leaves 17 MB and the loop continues;
				// unloading 2 more leaves 15 MB and the loop stops. The total number of bytes
				// unloaded is returned.
				if((beforeTotal - unloadSize) < targetMemoryMB * 1024 * 1024)
				{
					break;
				}
			}
		}
		return unloadSize;
	}

	#region culling
	public CullingParameter cullingParam = new CullingParameter();
	private bool UseCullingPlane = true;
	private CullingPlane cullingPlane = new CullingPlane();
	public bool CullingPlaneSameSide(Vector3 globalPosition)
	{
		return cullingPlane.SameSide(globalPosition);
	}
	/// <summary>
	/// Recomputes the plane in PreCulling, then lets every non-null root node cull against it.
	/// </summary>
	private void Culling()
	{
		if (!UseCullingPlane)
		{
			return;
		}
		PreCulling();
		int maxCount = rootNodeList.Count;
		for (int i = 0; i < maxCount; ++i)
		{
			var root = rootNodeList[i];
			if (root != null)
			{
				root.ViewCulling();
			}
		}
		return;
	}

	/// <summary>
	/// The plane distance comes from the camera dolly. At scale index 2 or above, the slider value
	/// is clamped to 0.5..1 and remapped to 0..1 to move the plane origin from the look-at surface
	/// point toward the camera. For example, 0.75 gives 0.5, which places the origin halfway.
	/// </summary>
	private void PreCulling()
	{
		float distance = 0.0f;
		distance = cullingParam.GetDistance(SingletonMonoBehaviour<earthUI>.instance.nowCameraDolly01);

		var targetPos = AppTerrainUtil.camPos;
		if (msbScene == null)
		{
			msbScene = nguiMng.instance.GetScene<euiMapScaleBar>();
		}
		if(msbScene != null && msbScene.GetSliderScaleIdx() >= 2)
		{
			float minlimit = 0.5f;
			var val = Mathf.Clamp(msbScene.GetSliderValue(), minlimit, 1.0f);
			val = (val - minlimit) / (1.0f - minlimit);
			targetPos = Vector3.Lerp(AppTerrainUtil.camLookSurfacePos, AppTerrainUtil.camPos, val);
		}
		cullingPlane.UpdatePlane(targetPos, distance);
	}
	[ContextMenu("Culling On")]
	private void TestOn()
	{
		EnableCullingPlane(true);
	}

	[ContextMenu("Culling Off")]
	private void TestOff()
	{
		EnableCullingPlane(false);
	}
	/// <summary>
	/// Disabling resets culling on every node. Enabling takes effect on the next Update.
	/// </summary>
	public void EnableCullingPlane(bool enable)
	{
		UseCullingPlane = enable;
		if(enable == false)
		{
			int maxCount = rootNodeList.Count;
			for (int i = 0; i < maxCount; ++i)
			{
				var root = rootNodeList[i];
				if (root != null)
				{
					root.ForceCullingReset();
				}
			}
		}
	}
	#endregion
}
